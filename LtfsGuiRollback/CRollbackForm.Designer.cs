namespace LtfsGuiRollback {
    partial class CRollbackForm {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CRollbackForm));
            this.m_roTextBox1 = new System.Windows.Forms.TextBox();
            this.m_roDataGridView1 = new System.Windows.Forms.DataGridView();
            this.m_roGenerationDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_roDateTimeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_roRollbackPointBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_roOKButton = new System.Windows.Forms.Button();
            this.m_roLabel1 = new System.Windows.Forms.Label();
            this.m_roCheckBox1 = new System.Windows.Forms.CheckBox();
            this.m_roCancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_roDataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_roRollbackPointBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_roTextBox1
            // 
            resources.ApplyResources(this.m_roTextBox1, "m_roTextBox1");
            this.m_roTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.m_roTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_roTextBox1.Name = "m_roTextBox1";
            // 
            // m_roDataGridView1
            // 
            this.m_roDataGridView1.AllowUserToAddRows = false;
            this.m_roDataGridView1.AllowUserToDeleteRows = false;
            this.m_roDataGridView1.AllowUserToResizeColumns = false;
            this.m_roDataGridView1.AllowUserToResizeRows = false;
            resources.ApplyResources(this.m_roDataGridView1, "m_roDataGridView1");
            this.m_roDataGridView1.AutoGenerateColumns = false;
            this.m_roDataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.m_roDataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.m_roDataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            this.m_roDataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_roDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_roDataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_roGenerationDataGridViewTextBoxColumn,
            this.m_roDateTimeDataGridViewTextBoxColumn});
            this.m_roDataGridView1.DataSource = this.m_roRollbackPointBindingSource;
            this.m_roDataGridView1.MultiSelect = false;
            this.m_roDataGridView1.Name = "m_roDataGridView1";
            this.m_roDataGridView1.ReadOnly = true;
            this.m_roDataGridView1.RowHeadersVisible = false;
            this.m_roDataGridView1.RowTemplate.Height = 21;
            this.m_roDataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_roDataGridView1.TabStop = false;
            this.m_roDataGridView1.SelectionChanged += new System.EventHandler(this.On_DataGridView1_SelectionChange);
            // 
            // m_roGenerationDataGridViewTextBoxColumn
            // 
            this.m_roGenerationDataGridViewTextBoxColumn.DataPropertyName = "Generation";
            resources.ApplyResources(this.m_roGenerationDataGridViewTextBoxColumn, "m_roGenerationDataGridViewTextBoxColumn");
            this.m_roGenerationDataGridViewTextBoxColumn.Name = "m_roGenerationDataGridViewTextBoxColumn";
            this.m_roGenerationDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // m_roDateTimeDataGridViewTextBoxColumn
            // 
            this.m_roDateTimeDataGridViewTextBoxColumn.DataPropertyName = "DateTime";
            resources.ApplyResources(this.m_roDateTimeDataGridViewTextBoxColumn, "m_roDateTimeDataGridViewTextBoxColumn");
            this.m_roDateTimeDataGridViewTextBoxColumn.Name = "m_roDateTimeDataGridViewTextBoxColumn";
            this.m_roDateTimeDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // m_roRollbackPointBindingSource
            // 
            this.m_roRollbackPointBindingSource.DataSource = typeof(LtfsMgmtLib.Base.CRollbackPoint);
            // 
            // m_roOKButton
            // 
            resources.ApplyResources(this.m_roOKButton, "m_roOKButton");
            this.m_roOKButton.Name = "m_roOKButton";
            this.m_roOKButton.UseVisualStyleBackColor = true;
            this.m_roOKButton.Click += new System.EventHandler(this.On_OKButton_Click);
            // 
            // m_roLabel1
            // 
            resources.ApplyResources(this.m_roLabel1, "m_roLabel1");
            this.m_roLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.m_roLabel1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.m_roLabel1.Name = "m_roLabel1";
            // 
            // m_roCheckBox1
            // 
            resources.ApplyResources(this.m_roCheckBox1, "m_roCheckBox1");
            this.m_roCheckBox1.Name = "m_roCheckBox1";
            this.m_roCheckBox1.TabStop = false;
            this.m_roCheckBox1.UseVisualStyleBackColor = true;
            // 
            // m_roCancelButton
            // 
            resources.ApplyResources(this.m_roCancelButton, "m_roCancelButton");
            this.m_roCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_roCancelButton.Name = "m_roCancelButton";
            this.m_roCancelButton.UseVisualStyleBackColor = true;
            this.m_roCancelButton.Click += new System.EventHandler(this.On_CancelButton_Click);
            // 
            // CRollbackForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_roCancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.m_roTextBox1);
            this.Controls.Add(this.m_roDataGridView1);
            this.Controls.Add(this.m_roOKButton);
            this.Controls.Add(this.m_roLabel1);
            this.Controls.Add(this.m_roCheckBox1);
            this.Controls.Add(this.m_roCancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CRollbackForm";
            this.Load += new System.EventHandler(this.On_RollbackForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.m_roDataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_roRollbackPointBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox m_roTextBox1;
        private System.Windows.Forms.DataGridView m_roDataGridView1;
        private System.Windows.Forms.Button m_roOKButton;
        private System.Windows.Forms.Label m_roLabel1;
        private System.Windows.Forms.CheckBox m_roCheckBox1;
        private System.Windows.Forms.Button m_roCancelButton;
        private System.Windows.Forms.BindingSource m_roRollbackPointBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_roGenerationDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_roDateTimeDataGridViewTextBoxColumn;
    }
}
