/*
 * Shows a locker layout chosen in frmExpCasilleros in a grid sized from that layout's NumFilas and
 * NumColumnas row in CasillerosXML, and passes the grid, the layout ID and the current level to
 * General for filling, formatting, counting, status changes and the Excel export. planoID is the
 * shared state: the level, status, cell and Excel handlers do nothing while it is null.
 * dibujaPlano is the one redraw path, run after a layout opens, after a level change and after a
 * status change, and it refreshes the five status counts and the total. Clicking a cell names its
 * status in lblEstatus.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace GARLAVIO
{
    /// <summary>
    /// Main window: shows one level of the layout chosen in frmExpCasilleros, coloured by status,
    /// with the counts per status, and changes the status of the selected lockers.
    /// </summary>
    public class frmCasilleros : Form
    {
        private IContainer components = null;
        private DataGridView dgvCasilleros;
        private GroupBox groupBox1;
        private Button btnAbrir;
        private Label label1;
        private NumericUpDown nudNivel;
        private Button btnExcel;
        private Label lblTotal;
        private GroupBox groupBox2;
        private Button btnSinCasillero;
        private Button btnBaja;
        private Button btnAsignado;
        private Button btnDisponible;
        private Button btnReservado;
        private Label lblSinCasillero;
        private Label lblBaja;
        private Label lblAsignado;
        private Label lblDisponible;
        private Label lblReservado;
        private Label lblEstatus;

        private General general = new General();
        private SQLConexion ConexionSQL = new SQLConexion();

        // The open layout's ID; null until one is chosen.
        private string planoID;
        /// <summary>
        /// Indexed by status number, matching the status buttons' Tags 1 to 5; index 0 stands for
        /// any value outside that range, so a status of 7 shows PorAsignar.
        /// </summary>
        private string[] nombreEstatus = { "PorAsignar", "Sin Casillero", "Baja", "Asignado", "Disponible", "Reservado" };

        public frmCasilleros()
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

        private void InitializeComponent()
        {
            this.dgvCasilleros = new System.Windows.Forms.DataGridView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnAbrir = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.nudNivel = new System.Windows.Forms.NumericUpDown();
            this.btnExcel = new System.Windows.Forms.Button();
            this.lblTotal = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnSinCasillero = new System.Windows.Forms.Button();
            this.btnBaja = new System.Windows.Forms.Button();
            this.btnAsignado = new System.Windows.Forms.Button();
            this.btnDisponible = new System.Windows.Forms.Button();
            this.btnReservado = new System.Windows.Forms.Button();
            this.lblSinCasillero = new System.Windows.Forms.Label();
            this.lblBaja = new System.Windows.Forms.Label();
            this.lblAsignado = new System.Windows.Forms.Label();
            this.lblDisponible = new System.Windows.Forms.Label();
            this.lblReservado = new System.Windows.Forms.Label();
            this.lblEstatus = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCasilleros)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNivel)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvCasilleros
            // 
            this.dgvCasilleros.AllowUserToAddRows = false;
            this.dgvCasilleros.AllowUserToDeleteRows = false;
            this.dgvCasilleros.AllowUserToResizeColumns = false;
            this.dgvCasilleros.AllowUserToResizeRows = false;
            this.dgvCasilleros.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvCasilleros.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvCasilleros.ColumnHeadersVisible = false;
            this.dgvCasilleros.Location = new System.Drawing.Point(12, 74);
            this.dgvCasilleros.Name = "dgvCasilleros";
            this.dgvCasilleros.ReadOnly = true;
            this.dgvCasilleros.RowHeadersVisible = false;
            this.dgvCasilleros.Size = new System.Drawing.Size(560, 375);
            this.dgvCasilleros.TabIndex = 1;
            this.dgvCasilleros.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCasilleros_CellClick);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnAbrir);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.nudNivel);
            this.groupBox1.Controls.Add(this.btnExcel);
            this.groupBox1.Controls.Add(this.lblTotal);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(760, 56);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Plano";
            // 
            // btnAbrir
            // 
            this.btnAbrir.Location = new System.Drawing.Point(9, 21);
            this.btnAbrir.Name = "btnAbrir";
            this.btnAbrir.Size = new System.Drawing.Size(89, 23);
            this.btnAbrir.TabIndex = 0;
            this.btnAbrir.Text = "Abrir";
            this.btnAbrir.UseVisualStyleBackColor = true;
            this.btnAbrir.Click += new System.EventHandler(this.btnAbrir_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(114, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Nivel";
            // 
            // nudNivel
            // 
            this.nudNivel.Location = new System.Drawing.Point(151, 22);
            this.nudNivel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudNivel.Name = "nudNivel";
            this.nudNivel.Size = new System.Drawing.Size(50, 20);
            this.nudNivel.TabIndex = 2;
            this.nudNivel.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudNivel.ValueChanged += new System.EventHandler(this.nudNivel_ValueChanged);
            // 
            // btnExcel
            // 
            this.btnExcel.Location = new System.Drawing.Point(217, 21);
            this.btnExcel.Name = "btnExcel";
            this.btnExcel.Size = new System.Drawing.Size(89, 23);
            this.btnExcel.TabIndex = 3;
            this.btnExcel.Text = "Excel";
            this.btnExcel.UseVisualStyleBackColor = true;
            this.btnExcel.Click += new System.EventHandler(this.btnExcel_Click);
            // 
            // lblTotal
            // 
            this.lblTotal.AutoSize = true;
            this.lblTotal.Location = new System.Drawing.Point(322, 26);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(40, 13);
            this.lblTotal.TabIndex = 4;
            this.lblTotal.Text = "Total : ";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.btnSinCasillero);
            this.groupBox2.Controls.Add(this.lblSinCasillero);
            this.groupBox2.Controls.Add(this.btnBaja);
            this.groupBox2.Controls.Add(this.lblBaja);
            this.groupBox2.Controls.Add(this.btnAsignado);
            this.groupBox2.Controls.Add(this.lblAsignado);
            this.groupBox2.Controls.Add(this.btnDisponible);
            this.groupBox2.Controls.Add(this.lblDisponible);
            this.groupBox2.Controls.Add(this.btnReservado);
            this.groupBox2.Controls.Add(this.lblReservado);
            this.groupBox2.Controls.Add(this.lblEstatus);
            this.groupBox2.Location = new System.Drawing.Point(582, 74);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(190, 375);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Estatus";
            // 
            // btnSinCasillero
            // 
            this.btnSinCasillero.BackColor = System.Drawing.Color.DarkGray;
            this.btnSinCasillero.Location = new System.Drawing.Point(9, 21);
            this.btnSinCasillero.Name = "btnSinCasillero";
            this.btnSinCasillero.Size = new System.Drawing.Size(110, 23);
            this.btnSinCasillero.TabIndex = 0;
            this.btnSinCasillero.Tag = "1";
            this.btnSinCasillero.Text = "Sin Casillero";
            this.btnSinCasillero.UseVisualStyleBackColor = false;
            this.btnSinCasillero.Click += new System.EventHandler(this.btnEstatus_Click);
            // 
            // lblSinCasillero
            // 
            this.lblSinCasillero.AutoSize = true;
            this.lblSinCasillero.Location = new System.Drawing.Point(125, 26);
            this.lblSinCasillero.Name = "lblSinCasillero";
            this.lblSinCasillero.Size = new System.Drawing.Size(16, 13);
            this.lblSinCasillero.TabIndex = 1;
            this.lblSinCasillero.Text = "()";
            // 
            // btnBaja
            // 
            this.btnBaja.BackColor = System.Drawing.Color.Red;
            this.btnBaja.Location = new System.Drawing.Point(9, 50);
            this.btnBaja.Name = "btnBaja";
            this.btnBaja.Size = new System.Drawing.Size(110, 23);
            this.btnBaja.TabIndex = 2;
            this.btnBaja.Tag = "2";
            this.btnBaja.Text = "Baja";
            this.btnBaja.UseVisualStyleBackColor = false;
            this.btnBaja.Click += new System.EventHandler(this.btnEstatus_Click);
            // 
            // lblBaja
            // 
            this.lblBaja.AutoSize = true;
            this.lblBaja.Location = new System.Drawing.Point(125, 55);
            this.lblBaja.Name = "lblBaja";
            this.lblBaja.Size = new System.Drawing.Size(16, 13);
            this.lblBaja.TabIndex = 3;
            this.lblBaja.Text = "()";
            // 
            // btnAsignado
            // 
            this.btnAsignado.BackColor = System.Drawing.Color.Gold;
            this.btnAsignado.Location = new System.Drawing.Point(9, 79);
            this.btnAsignado.Name = "btnAsignado";
            this.btnAsignado.Size = new System.Drawing.Size(110, 23);
            this.btnAsignado.TabIndex = 4;
            this.btnAsignado.Tag = "3";
            this.btnAsignado.Text = "Asignado";
            this.btnAsignado.UseVisualStyleBackColor = false;
            this.btnAsignado.Click += new System.EventHandler(this.btnEstatus_Click);
            // 
            // lblAsignado
            // 
            this.lblAsignado.AutoSize = true;
            this.lblAsignado.Location = new System.Drawing.Point(125, 84);
            this.lblAsignado.Name = "lblAsignado";
            this.lblAsignado.Size = new System.Drawing.Size(16, 13);
            this.lblAsignado.TabIndex = 5;
            this.lblAsignado.Text = "()";
            // 
            // btnDisponible
            // 
            this.btnDisponible.BackColor = System.Drawing.Color.YellowGreen;
            this.btnDisponible.Location = new System.Drawing.Point(9, 108);
            this.btnDisponible.Name = "btnDisponible";
            this.btnDisponible.Size = new System.Drawing.Size(110, 23);
            this.btnDisponible.TabIndex = 6;
            this.btnDisponible.Tag = "4";
            this.btnDisponible.Text = "Disponible";
            this.btnDisponible.UseVisualStyleBackColor = false;
            this.btnDisponible.Click += new System.EventHandler(this.btnEstatus_Click);
            // 
            // lblDisponible
            // 
            this.lblDisponible.AutoSize = true;
            this.lblDisponible.Location = new System.Drawing.Point(125, 113);
            this.lblDisponible.Name = "lblDisponible";
            this.lblDisponible.Size = new System.Drawing.Size(16, 13);
            this.lblDisponible.TabIndex = 7;
            this.lblDisponible.Text = "()";
            // 
            // btnReservado
            // 
            this.btnReservado.BackColor = System.Drawing.Color.Gray;
            this.btnReservado.Location = new System.Drawing.Point(9, 137);
            this.btnReservado.Name = "btnReservado";
            this.btnReservado.Size = new System.Drawing.Size(110, 23);
            this.btnReservado.TabIndex = 8;
            this.btnReservado.Tag = "5";
            this.btnReservado.Text = "Reservado";
            this.btnReservado.UseVisualStyleBackColor = false;
            this.btnReservado.Click += new System.EventHandler(this.btnEstatus_Click);
            // 
            // lblReservado
            // 
            this.lblReservado.AutoSize = true;
            this.lblReservado.Location = new System.Drawing.Point(125, 142);
            this.lblReservado.Name = "lblReservado";
            this.lblReservado.Size = new System.Drawing.Size(16, 13);
            this.lblReservado.TabIndex = 9;
            this.lblReservado.Text = "()";
            // 
            // lblEstatus
            // 
            this.lblEstatus.AutoSize = true;
            this.lblEstatus.ForeColor = System.Drawing.Color.DimGray;
            this.lblEstatus.Location = new System.Drawing.Point(9, 180);
            this.lblEstatus.Name = "lblEstatus";
            this.lblEstatus.Size = new System.Drawing.Size(0, 13);
            this.lblEstatus.TabIndex = 10;
            // 
            // frmCasilleros
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 461);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.dgvCasilleros);
            this.Controls.Add(this.groupBox2);
            this.Name = "frmCasilleros";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Casilleros";
            ((System.ComponentModel.ISupportInitialize)(this.dgvCasilleros)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNivel)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Picks a layout; the grid gets its rows and columns, then each locker's EstatusA.
        /// </summary>
        private void btnAbrir_Click(object sender, EventArgs e)
        {
            frmExpCasilleros frmPlanos = new frmExpCasilleros();
            frmPlanos.ShowDialog(this);
            // With no ID chosen, the previous layout, grid and planoID stay as they were.
            if (frmPlanos.ID1 == null)
                return;

            // The connection goes to the adapter unopened; Fill opens it and closes it again.
            SqlDataAdapter da = new SqlDataAdapter("SELECT NumFilas,NumColumnas FROM CasillerosXML WHERE ID=@ID", ConexionSQL.Conexion());
            da.SelectCommand.Parameters.AddWithValue("@ID", frmPlanos.ID1);
            DataTable dt = new DataTable();
            da.Fill(dt);

            planoID = frmPlanos.ID1;
            // Setting ColumnCount to 0 first clears all old columns and their cells, so the new
            // size does not build on the previous layout.
            dgvCasilleros.ColumnCount = 0;
            // If the ID had no row, Rows[0] throws here, after planoID and the cleared columns
            // have already changed.
            dgvCasilleros.ColumnCount = int.Parse(dt.Rows[0]["NumColumnas"].ToString());
            dgvCasilleros.RowCount = int.Parse(dt.Rows[0]["NumFilas"].ToString());
            // The grid needs its final row and column counts before actualizaTablaSQL and
            // dibujaPlano receive it.
            general.actualizaTablaSQL(dgvCasilleros, planoID);
            dibujaPlano();
        }

        private void dibujaPlano()
        {
            // The level as text, e.g. 2 gives "2"; the control's minimum is 1.
            String nivel = nudNivel.Value.ToString();

            general.formatDataGridView(dgvCasilleros, true);
            general.formatDataGridViewVista(dgvCasilleros, true, nivel, planoID);

            // Each count is asked for by status number as text, the same numbers the status
            // buttons hold in Tag.
            lblSinCasillero.Text = general.cuentaDataGridView(dgvCasilleros, "1", planoID, nivel);
            lblBaja.Text = general.cuentaDataGridView(dgvCasilleros, "2", planoID, nivel);
            lblAsignado.Text = general.cuentaDataGridView(dgvCasilleros, "3", planoID, nivel);
            lblDisponible.Text = general.cuentaDataGridView(dgvCasilleros, "4", planoID, nivel);
            lblReservado.Text = general.cuentaDataGridView(dgvCasilleros, "5", planoID, nivel);
            lblTotal.Text = "Total : " + general.cuentaEtiquetaCasilleros(dgvCasilleros, planoID);
            dgvCasilleros.Invalidate();
        }

        private void nudNivel_ValueChanged(object sender, EventArgs e)
        {
            if (planoID != null)
                dibujaPlano();
        }

        /// <summary>
        /// The button's Tag is the status given to the selected lockers.
        /// </summary>
        private void btnEstatus_Click(object sender, EventArgs e)
        {
            if (planoID == null)
                return;

            // Tag is the string set in InitializeComponent, e.g. "2" on btnBaja, parsed to status
            // 2 and applied at the current level.
            general.cambiaEstatusGrid(dgvCasilleros, int.Parse((String)((Button)sender).Tag), true, planoID, nudNivel.Value.ToString());
            dibujaPlano();
        }

        private void dgvCasilleros_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on a header gives index -1 and is ignored.
            if (planoID == null || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            String nivel = nudNivel.Value.ToString();
            if (general.existeData(dgvCasilleros, e.RowIndex, e.ColumnIndex, planoID, nivel))
            {
                int estatus = general.existeDatabyValue(dgvCasilleros, e.RowIndex, e.ColumnIndex, planoID, nivel);
                // For example, a status of 3 shows Asignado.
                lblEstatus.Text = nombreEstatus[estatus >= 1 && estatus <= 5 ? estatus : 0];
            }
            else
                lblEstatus.Text = "Espacio Libre";
        }

        private void btnExcel_Click(object sender, EventArgs e)
        {
            if (planoID != null)
                general.enviarExcel(dgvCasilleros, planoID, nudNivel.Value.ToString());
        }
    }
}
