using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace HybridStoreTester
{
    /// <summary>
    /// Generische Form zur Selection eines Listenelements
    /// </summary>
    public partial class SelectListForm : Form
    {
        /// <summary>
        /// Holds the raw Tag of the picked row or cell. It stays null until a pick is made.
        /// </summary>
        object clickedTag;
        string clickedText;

        /// <summary>
        /// Gibt den gewünschten Spaltenindex des Textes, der per ClickedText
        /// zurückgegeben wird (-1 == Tag Wert).
        /// </summary>
        public int TextColumnIndex { get; set; } = -1;

        /// <summary>
        /// Constructor to force initialization;
        /// </summary>
        public SelectListForm()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Adds an Item to the Items List
        /// </summary>
        /// <param name="name">Name to display</param>
        /// <param name="value">Value object</param>
        /// <returns></returns>
        public ListViewItem AddItem(string name, object value = null)
        {
            var item = lstView.Items.Add(name);
            item.Tag = value;

            return item;
        }

        /// <summary>
        /// Allows adding subitems/columns to the items list
        /// </summary>
        /// <param name="headerText"></param>
        /// <param name="width"></param>
        public void ColumnsAdd(string headerText, int width)
        {
            lstView.Columns.Add(headerText, width);
        }


        /// <summary>
        /// Allows access to the List control to allow more specialized behavior
        /// </summary>
        public ListView List
        {
            get { return this.lstView; }
        }

        /// <summary>
        /// Allows clearing the items on the list
        /// </summary>
        public void ItemsClear()
        {
            lstView.Items.Clear();
        }

        /// <summary>
        /// Clears the columns in the list
        /// </summary>
        public void ColumnsClear()
        {
            lstView.Columns.Clear();
        }


        /// <summary>
        /// Generic method to create the list items based on the passed in class
        /// fields (or properties, when it has no fields) dynamically. Each one
        /// creates a column and and item with the same name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">Data passed in as an IEnumerable list</param>
        public void Fill<T>(IEnumerable<T> data)
        {
            // Repainting is suspended while rows are added. The finally block resumes it even when
            // a GetValue call throws.
            lstView.BeginUpdate();
            // Clear removes the columns as well as the items, so columns from an earlier Fill or
            // ColumnsAdd are dropped.
            lstView.Clear();
            try
            {

                // Public fields become columns, in reflection order. A type without public fields
                // lists its public properties instead.
                MemberInfo[] fields = typeof(T).GetFields();
                if (fields.Length == 0)
                    fields = typeof(T).GetProperties();


                // *** First create columns for each field
                foreach (var field in fields)
                {
                    lstView.Columns.Add(field.Name);
                }

                // *** Now populate the rows for each field
                foreach (var item in data)
                {
                    // *** first create the list item
                    var field = fields[0];
                    // The first field's value is the row text, and its raw value is the row Tag
                    // that ClickedTag returns.
                    var val = GetValue(field, item);
                    var row = lstView.Items.Add(val == null ? "" : val.ToString());
                    row.Tag = val;  // store raw value

                    // The remaining fields become subitems, each keeping its raw value in Tag. A
                    // null value shows as an empty cell.
                    for (int i = 1; i < fields.Length; i++)
                    {
                        field = fields[i];
                        val = GetValue(field, item);

                        // *** turn this into subitems 
                        row.SubItems.Add(val == null ? "" : val.ToString()).Tag = val; // add subItem value
                    } 
                }
            }
            finally
            {
                lstView.EndUpdate();
            }
        }

        static object GetValue(MemberInfo member, object item)
        {
            return member is FieldInfo field ? field.GetValue(item) : ((PropertyInfo)member).GetValue(item);
        }


        /// <summary>
        /// Returns the tag from the item that was clicked
        /// </summary>
        public object ClickedTag
        {
            get { return clickedTag; }
        }

        /// <summary>
        /// Returns the clicked text from the item or subitem that was selected
        /// </summary>
        public string ClickedText
        {
            get { return clickedText; }
        }

        /// <summary>
        /// Subitem 0 is the item itself, so index 0 returns the row text and index n returns the
        /// nth subitem's text. Any negative index falls back to clickedTag, which callers must set
        /// first.
        /// </summary>
        private string GetClickedText(ListViewItem item)
        {
            int index = this.TextColumnIndex;

            if (index == 0) return item.Text;
            if (index > 0) return item.SubItems[index].Text;

            return clickedTag?.ToString() ?? string.Empty;
        }


        private void lstView_DoubleClick(object sender, EventArgs e)
        {
            // HitTest needs client coordinates, but the cursor position is in screen coordinates.
            var p = lstView.PointToClient(Control.MousePosition);

            var hitInfo = lstView.HitTest(p);
            if (hitInfo == null)   // no data available
                return;

            // A cell with its own Tag, as Fill creates, wins over the row Tag. The row Tag comes
            // next, then the selected row.
            if (hitInfo.Item != null && hitInfo.SubItem != null && hitInfo.SubItem.Tag != null)
            {
                // clickedTag is assigned before GetClickedText because that method reads it for
                // the -1 default.
                clickedTag = hitInfo.SubItem.Tag;
                clickedText = GetClickedText(hitInfo.Item);
                this.DialogResult = DialogResult.OK;
                Close();
                return;
            }

            if (hitInfo.Item != null && hitInfo.Item.Tag != null)
            {
                clickedTag = hitInfo.Item.Tag;
                clickedText = GetClickedText(hitInfo.Item);
                this.DialogResult = DialogResult.OK;
                Close();
                return;
            }

            if (lstView.SelectedItems.Count == 1)
            {
                clickedTag = lstView.SelectedItems[0].Tag;
                clickedText = GetClickedText(lstView.SelectedItems[0]);
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btn_CopyData_Click(object sender, EventArgs e)
        {
            // A cell holding a line break, tab or quote is wrapped in quotes with inner quotes
            // doubled, so a spreadsheet paste keeps it in one cell. For example, say "hi" becomes
            // "say ""hi""".
            char[] cBadChars = { '\r', '\n', '\t', '"' };

            StringBuilder sb = new StringBuilder();
            foreach (ListViewItem item in lstView.Items)
            {
                foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                {
                    string text = subItem.Text;
                    if (text.IndexOfAny(cBadChars) >= 0)
                    {
                        text = text.Replace("\"", "\"\"");
                        sb.AppendFormat("\"{0}\"", text);
                    }
                    else
                    {
                        sb.Append(text);
                    }

                    // Every cell, the last one included, is followed by a tab, so each line ends
                    // in a tab.
                    sb.Append("\t");

                }

                sb.AppendLine();
            }

            Clipboard.Clear();
            Clipboard.SetText(sb.ToString());
        }

        private void lstView_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The button's DialogResult closes the dialog with OK even when no row is selected.
        /// ClickedTag is then left unchanged.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (lstView.SelectedItems.Count > 0)
                UseSelectedAndClose();
        }

        /// <summary>
        /// MultiSelect is off, so SelectedItems[0] is the only selected row. Nothing happens when
        /// Enter comes with no selection.
        /// </summary>
        private void UseSelectedAndClose()
        {
            if (lstView.SelectedItems.Count == 0)
                return;

            this.clickedTag = lstView.SelectedItems[0].Tag;
            this.clickedText = GetClickedText(lstView.SelectedItems[0]);
            this.DialogResult = DialogResult.OK;
            Close();

        }

        private void SelectListForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys.Return and Keys.Enter are the same value. KeyData carries modifiers, so
            // Shift+Enter does not match.
            if(e.KeyData == Keys.Return || e.KeyData == Keys.Enter)
            {
                UseSelectedAndClose();
            }
        }

        private void lstView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return || e.KeyData == Keys.Enter)
            {
                UseSelectedAndClose();    
            }
        }
    }

}
