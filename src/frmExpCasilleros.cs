/*
 * Lists every plan from CasillerosXML in a read-only grid and narrows the list as the user types.
 * Double-clicking a row or pressing Seleccionar records that row's plan ID and closes the form.
 * The caller reads the choice through ID1 after the form closes; ID is null when nothing was
 * chosen.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace GARLAVIO
{
    public class frmExpCasilleros : Form
    {
        private IContainer components = null;
        private DataGridView dgvDetalleCasillero;
        private GroupBox groupBox1;
        private Button button1;
        private TextBox textBox1;
        private Label label1;

        private frmConfigPG form = new frmConfigPG();
        private SQLConexion ConexionSQL = new SQLConexion();

        private DataTable dt;
        private SqlDataAdapter da;
        public TextBox tb;
        string ID;
        public Point PointLine;

        public frmExpCasilleros()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds the Plano text, the first grid column, of the row picked before closing.
        /// </summary>
        public string ID1
        {
            get
            {
                return this.ID;
            }
            set
            {
                this.ID = value;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmExpCasilleros));
            this.dgvDetalleCasillero = new System.Windows.Forms.DataGridView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDetalleCasillero)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvDetalleCasillero
            // 
            this.dgvDetalleCasillero.AllowUserToAddRows = false;
            this.dgvDetalleCasillero.AllowUserToDeleteRows = false;
            this.dgvDetalleCasillero.AllowUserToResizeColumns = false;
            this.dgvDetalleCasillero.AllowUserToResizeRows = false;
            this.dgvDetalleCasillero.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvDetalleCasillero.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.dgvDetalleCasillero.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDetalleCasillero.Location = new System.Drawing.Point(12, 101);
            this.dgvDetalleCasillero.Name = "dgvDetalleCasillero";
            this.dgvDetalleCasillero.ReadOnly = true;
            this.dgvDetalleCasillero.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvDetalleCasillero.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDetalleCasillero.Size = new System.Drawing.Size(561, 191);
            this.dgvDetalleCasillero.TabIndex = 0;
            this.dgvDetalleCasillero.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDetalleCasillero_CellDoubleClick);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.textBox1);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(561, 74);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Seleccion Casillero";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(195, 41);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(89, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Seleccionar";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(9, 42);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(180, 20);
            this.textBox1.TabIndex = 1;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(7, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Dato a Buscar";
            // 
            // frmExpCasilleros
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(583, 304);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.dgvDetalleCasillero);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmExpCasilleros";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Casilleros";
            this.Load += new System.EventHandler(this.DetalleCasilleros_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDetalleCasillero)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private void DetalleCasilleros_Load(object sender, EventArgs e)
        {
            try
            {
                string vConsulta;

                // ID is converted to varchar so the Plano column is text, which the LIKE filter in
                // textBox1_TextChanged needs. The widths below assume these six columns in this
                // order.
                vConsulta = "SELECT convert(varchar,ID) AS Plano,Seccion,Ubicacion,NumFilas AS Filas,NumColumnas AS Columnas,NumCreados AS 'No Casilleros' FROM CasillerosXML";
                da = new SqlDataAdapter(vConsulta, ConexionSQL.Conexion());
                dt = new DataTable();
                da.Fill(dt);
                dgvDetalleCasillero.DataSource = dt;
                dgvDetalleCasillero.Columns[0].Width = 40;
                dgvDetalleCasillero.Columns[1].Width = 137;
                dgvDetalleCasillero.Columns[2].Width = 80;
                dgvDetalleCasillero.Columns[3].Width = 80;
                dgvDetalleCasillero.Columns[4].Width = 80;
                dgvDetalleCasillero.Columns[5].Width = 100;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        private void label2_Click(object sender, EventArgs e)
        {
            Close();
        }

      
        /// <summary>
        /// Shows rows whose Plano or Seccion contains the typed text, and restores the full list
        /// with a self-comparison filter when the box is empty. Any exception while setting the
        /// filter is ignored, and the previous filter stays in effect.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (textBox1.Text != "")
                {
                    this.dt.DefaultView.RowFilter = "Plano like" + " '%" + textBox1.Text +
                                    "%'" + " OR Seccion like" + " '%" + textBox1.Text + "%'";
                }
                else
                    this.dt.DefaultView.RowFilter = "Plano=Plano OR Seccion=Seccion";
            }
            catch (Exception)
            {
            }
           

        }

        /// <summary>
        /// Takes the first column of the clicked row. A header double-click has RowIndex -1, so the
        /// lookup throws and ID stays unchanged, yet finally still closes the form.
        /// </summary>
        private void dgvDetalleCasillero_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                this.ID = dgvDetalleCasillero.Rows[e.RowIndex].Cells[0].Value.ToString();
            }
            catch (Exception)
            {
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Uses the current cell's row; with no current cell the exception path closes the form
        /// without setting ID.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                int currentRow = dgvDetalleCasillero.CurrentCell.RowIndex;

                this.ID = dgvDetalleCasillero.Rows[currentRow].Cells[0].Value.ToString();
                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }

    }
}
