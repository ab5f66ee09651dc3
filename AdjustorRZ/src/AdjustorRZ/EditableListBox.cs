/*
 * Edits ListBox items in place. Double-clicking a selected item lays one shared TextBox over that
 * item's row, filled with the item's text. Pressing Enter or leaving the box writes the text back
 * through EditableListBoxItem.Text, redraws the row and hides the box. NetworkRestoreListBoxItem
 * adapts a NetworkRestore struct to that interface, so an edit renames its label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AdjustorRZ.Properties;

namespace AdjustorRZ
{
    /// <summary>
    /// Items must implement this because the edit box casts SelectedItem to it when committing.
    /// </summary>
    public interface EditableListBoxItem
    {
        string Text { set; get; }
    }

    public class EditableListBox : ListBox
    {
        /// <summary>
        /// One edit box is reused for every item and lives as a child control of the list box, so
        /// its Location is in list-box coordinates.
        /// </summary>
        private TextBox editNetResTextBox;
        private IContainer components;

        /// <summary>
        /// リストボックスを破棄する前にクリーンアップを実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The box starts hidden and zero-sized and only appears after a double-click.
        /// </summary>
        private void InitializeComponent()
        {
            // コントローラー
            this.editNetResTextBox = new TextBox();

            components = new System.ComponentModel.Container();
            // ネットワークコンテキスト編集テキストボックス
            this.editNetResTextBox.Location = new System.Drawing.Point(0, 0);
            this.editNetResTextBox.Size = new System.Drawing.Size(0, 0);
            this.editNetResTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.editNetResTextBox.BackColor = System.Drawing.Color.Beige;
            this.editNetResTextBox.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
            this.editNetResTextBox.ForeColor = System.Drawing.Color.Blue;
            this.editNetResTextBox.Text = "";
            this.editNetResTextBox.Hide();
            this.editNetResTextBox.KeyPress += new KeyPressEventHandler(editNetResTextBox_KeyPress);
            this.editNetResTextBox.LostFocus += new System.EventHandler(this.editNetResTextBox_LostFocus);
            this.Controls.Add(editNetResTextBox);
            this.DoubleClick += new System.EventHandler(this.EditableListBox_DoubleClick);
        }

        public EditableListBox()
        {
            InitializeComponent();
        }

        #region 編集用テキストボックス

        /// <summary>
        /// ダブルクリックした時の処理
        /// </summary>
        private void EditableListBox_DoubleClick(object sender, EventArgs e)
        {
            // ネットワーク内容の編集
            ShowNetResEditBox();
        }

        /// <summary>
        /// ネットワークコンテキスト編集を表示
        /// </summary>
        private void ShowNetResEditBox()
        {
            // Double-clicking with no selection opens nothing.
            if (SelectedIndex < 0)
            {
                return;
            }

            // The box is inset by this many pixels. For a row at (0,15) sized 200x15, it lands at
            // (10,25) sized 190x5.
            int PLUS = 10;

            Rectangle g = GetItemRectangle(SelectedIndex);

            // 表示位置
            editNetResTextBox.Location = new Point(g.X + PLUS, g.Y + PLUS);
            // 表示サイズ
            editNetResTextBox.Size = new Size(g.Width - PLUS, g.Height - PLUS);
            // The starting text comes from ToString, which NetworkRestoreListBoxItem maps to the
            // label.
            editNetResTextBox.Text = SelectedItem.ToString();

            // 表示
            editNetResTextBox.Show();

            // カーソル
            editNetResTextBox.Focus();
            // The text is selected so that typing replaces it outright.
            editNetResTextBox.SelectAll();
        }



        /// <summary>
        /// ネットワーク内容編集からフォーカスがはずれたとき
        /// </summary>
        private void editNetResTextBox_LostFocus(object sender, EventArgs e)
        {
            // Mono keeps the focus on the box once Enter has hidden it, so a later focus loss
            // must not write into whatever item is selected by then.
            if (!editNetResTextBox.Visible) return;
            ((EditableListBoxItem)SelectedItem).Text = editNetResTextBox.Text;
            // RefreshItem makes the row redraw with the new text.
            RefreshItem(SelectedIndex);
            editNetResTextBox.Hide();
        }

        /// <summary>
        /// Enter commits just as losing focus does. Other keys type into the box as usual.
        /// </summary>
        private void editNetResTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                ((EditableListBoxItem)SelectedItem).Text = editNetResTextBox.Text;
                RefreshItem(SelectedIndex);
                editNetResTextBox.Hide();
            }
        }

        #endregion

    }

    /// <summary>
    /// NetworkRestore is a struct held in a field, so setting Text changes the copy stored in this
    /// item.
    /// </summary>
    public class NetworkRestoreListBoxItem : EditableListBoxItem
    {
        public NetworkRestore networkRestore;

        public override string ToString()
        {
            return networkRestore.label;
        }

        public string Text
        {
            set { networkRestore.label = value; }
            get { return networkRestore.label; }
        }

        public NetworkRestoreListBoxItem(NetworkRestore pNetworkRestore)
        {
            networkRestore = pNetworkRestore;
        }
    }
    #region 構造体
    public struct NetworkRestore
    {
        public string label;
        public NetworkRestoreSet set;
    }
    public struct NetworkRestoreSet
    {
        public UInt64 OP;
        public UInt16 OI;
        public byte CH;
        public byte ZS;
    }
    #endregion

}
