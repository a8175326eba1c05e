/*
 * Dialog that lets the user pick a new rule item to insert. It lists freshly built instances of
 * allowed item types, the table's simple items and, if the owner accepts RuleBase, the table's
 * rules, each wrapped in a RuleItemSelector so the list shows its description. Setting Rules fills
 * the list through LoadItems, which asks ListOwner about every candidate, so ListOwner must be set
 * first. Setting InsertTop reveals a position spinner whose value the caller reads back through
 * InsertPos.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using BNFUP.Interfaces;
using BNFUP.Rules;

namespace BNFUP.Controls
{
    public class dlgItems : Form
    {
        private ListBox lbItems;
        private Button bCancel;
        private Button bOK;
        private Label lInsert;
        private NumericUpDown udInsert;

        protected RuleTable _rules = null;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first, since it creates the controls whose designer
        /// placeholder texts are replaced here with localized strings.
        /// </summary>
        public dlgItems()
        {
            InitializeComponent();
            this.Text = Properties.Resources.TTL_NEWITEM;
            bOK.Text = Properties.Resources.BTN_OK;
            bCancel.Text = Properties.Resources.BTN_CANCEL;
            lInsert.Text = Properties.Resources.LAB_INSERTAT;
        }

        #region Public properties
        public RuleTable Rules
        {
            get { return _rules; }
            set
            {
                _rules = value;
                LoadItems();
            }
        }

        public int InsertTop
        {
            get { return (int) udInsert.Maximum; }
            // Maximum and Value get the same number, so the default position is the end. For
            // example, 3 allows 0 to 3 and starts at 3.
            set 
            {
                udInsert.Maximum = value;
                udInsert.Value = value;
                lInsert.Visible = true;
                udInsert.Visible = true;
            }
        }

        public int InsertPos
        {
            get { return (int) udInsert.Value; }
        }

        public IEditableItem ListOwner { get; set; }

        public IRuleItem SelectedObject
        {
            get
            {
                RuleItemSelector item = lbItems.SelectedItem as RuleItemSelector;
                return item != null ? item.Item : null;
            }
        }
        #endregion

        /// <summary>
        /// Each type from ItemTypes that ListOwner accepts with the generic flag is instantiated
        /// through its public parameterless constructor, so every such type needs one.
        /// </summary>
        private void LoadItems()
        {
            lbItems.Items.Clear();
            if (_rules != null)
            {
                foreach (Type t in _rules.ItemTypes)
                    if (ListOwner.ValidateType(t, true))
                    {
                        IRuleItem item = (IRuleItem)t.GetConstructor(Type.EmptyTypes).Invoke(null);
                        lbItems.Items.Add(new RuleItemSelector(item));
                    }

                foreach (IRuleItem item in _rules.SimpleItems)
                    if (!lbItems.Items.Contains(item) && ListOwner.ValidateType(item.GetType(), false))
                        lbItems.Items.Add(new RuleItemSelector(item));

                if (ListOwner.ValidateType(typeof(RuleBase), false))
                    foreach (RuleBase r in _rules.Rules)
                        lbItems.Items.Add(new RuleItemSelector(r));
            }
        }

        private void lbItems_SizeChanged(object sender, EventArgs e)
        {
            // Half the width gives two columns. For example, a 480-pixel box gets 240-pixel
            // columns.
            lbItems.ColumnWidth = lbItems.Width / 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dlgItems));
            this.lbItems = new System.Windows.Forms.ListBox();
            this.bCancel = new System.Windows.Forms.Button();
            this.bOK = new System.Windows.Forms.Button();
            this.lInsert = new System.Windows.Forms.Label();
            this.udInsert = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.udInsert)).BeginInit();
            this.SuspendLayout();
            // 
            // lbItems
            // 
            this.lbItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbItems.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbItems.FormattingEnabled = true;
            this.lbItems.ItemHeight = 20;
            this.lbItems.Location = new System.Drawing.Point(12, 12);
            this.lbItems.MultiColumn = true;
            this.lbItems.Name = "lbItems";
            this.lbItems.Size = new System.Drawing.Size(480, 324);
            this.lbItems.Sorted = true;
            this.lbItems.TabIndex = 0;
            this.lbItems.SizeChanged += new System.EventHandler(this.lbItems_SizeChanged);
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(417, 346);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 1;
            this.bCancel.Text = "button1";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // bOK
            // 
            this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point(334, 346);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.TabIndex = 2;
            this.bOK.Text = "button2";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // lInsert
            // 
            this.lInsert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lInsert.AutoSize = true;
            this.lInsert.Location = new System.Drawing.Point(13, 349);
            this.lInsert.Name = "lInsert";
            this.lInsert.Size = new System.Drawing.Size(35, 13);
            this.lInsert.TabIndex = 3;
            this.lInsert.Text = "label1";
            this.lInsert.Visible = false;
            // 
            // udInsert
            // 
            this.udInsert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.udInsert.Location = new System.Drawing.Point(75, 346);
            this.udInsert.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.udInsert.Name = "udInsert";
            this.udInsert.Size = new System.Drawing.Size(47, 20);
            this.udInsert.TabIndex = 4;
            this.udInsert.Visible = false;
            // 
            // dlgItems
            // 
            this.AcceptButton = this.bOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(504, 378);
            this.Controls.Add(this.udInsert);
            this.Controls.Add(this.lInsert);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.lbItems);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "dlgItems";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "dlgItems";
            ((System.ComponentModel.ISupportInitialize)(this.udInsert)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

    public class RuleItemSelector : IEquatable<RuleItemSelector>, IComparable<RuleItemSelector>
    {
        public RuleItemSelector(IRuleItem item)
        {
            Item = item;
        }

        public IRuleItem Item { get; set; }

        public override string ToString()
        {
            return Item!=null ? Item.Description : base.ToString();
        }

        /// <summary>
        /// Compares Item references, so two selectors over the same item are equal.
        /// </summary>
        public bool Equals(RuleItemSelector other)
        {
            return Item == other.Item;
        }

        public int CompareTo(RuleItemSelector other)
        {
            return String.Compare(this.ToString(), other.ToString(), true);
        }
    }
}
