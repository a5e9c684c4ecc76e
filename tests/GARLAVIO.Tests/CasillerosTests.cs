/*
 * Drives the program's windows as a user would, against the rows BaseDatos.Datos lays, and checks
 * grid colors, tooltips, count labels, exported files and what lands in the database. Each test
 * builds and shows a fresh main window in its constructor and disposes it afterwards, while the
 * collection fixture keeps one database process for all of them. Helpers reach private controls by
 * name and private handlers by reflection. AbrePlano and Mensajes use a WinForms Timer to answer
 * windows that the clicked code opens and waits on. Error paths rename a table and restore it in a
 * finally block, so later tests see the schema as laid.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GARLAVIO.Tests
{
    /// <summary>
    /// What the program does, as a user runs it: through the main window and the picker, on the
    /// data that BaseDatos lays before each test.
    /// </summary>
    [Collection("BaseDatos")]
    public class CasillerosTests : IDisposable
    {
        private frmCasilleros frm;

        public CasillerosTests()
        {
            // The data is reset before the window is built, so nothing a previous test changed
            // carries over.
            BaseDatos.Datos();
            frm = new frmCasilleros();
            frm.Show();
        }

        public void Dispose()
        {
            frm.Dispose();
        }

        [Fact]
        public void LaConexionLlevaLaContrasenaQueDescifraDecryptAlgoritmo()
        {
            // Only the connection string is read here; the connection is never opened.
            Assert.Equal("Casilleros1", new SqlConnectionStringBuilder(new SQLConexion().Conexion().ConnectionString).Password);
        }

        [Fact]
        public void ElSelectorListaFiltraYDevuelveElPlano()
        {
            using (frmExpCasilleros selector = new frmExpCasilleros())
            {
                selector.Show();
                DataGridView lista = Control<DataGridView>(selector, "dgvDetalleCasillero");
                TextBox filtro = Control<TextBox>(selector, "textBox1");
                Assert.Equal(new[] { "1", "2", "12" }, Planos(lista));

                // The filter matches by text, not by whole ID: "2" keeps 2 and 12, and "Dam" keeps
                // only the layout whose section is 'Damas'.
                filtro.Text = "2";
                Assert.Equal(new[] { "2", "12" }, Planos(lista));
                filtro.Text = "Dam";
                Assert.Equal(new[] { "2" }, Planos(lista));
                filtro.Text = "";
                Assert.Equal(new[] { "1", "2", "12" }, Planos(lista));

                // DataGridViewCellEventArgs takes (column, row), so row 2 of the unfiltered list
                // is layout 12, which the handler must store in ID1 before hiding the picker.
                typeof(frmExpCasilleros).GetMethod("dgvDetalleCasillero_CellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(selector, new object[] { lista, new DataGridViewCellEventArgs(1, 2) });
                Assert.Equal("12", selector.ID1);
                Assert.False(selector.Visible);
            }

            // A list that can't be read shows its error instead of staying empty.
            BaseDatos.Ejecuta("ALTER TABLE CasillerosXML RENAME TO SinPlanos");
            try
            {
                using (frmExpCasilleros selector = new frmExpCasilleros())
                    Assert.Equal(1, Mensajes(() => selector.Show()));
            }
            finally
            {
                BaseDatos.Ejecuta("ALTER TABLE SinPlanos RENAME TO CasillerosXML");
            }
        }

        [Fact]
        public void SinPlanoElegidoNadaCambiaNiActua()
        {
            // With no layout chosen, both buttons and a picker closed without a choice must leave
            // the grid empty, the total blank and locker 2 at its laid 4|ALTA.
            Control<Button>(frm, "btnBaja").PerformClick();
            Control<Button>(frm, "btnExcel").PerformClick();
            AbrePlano(null);

            Assert.Equal(0, Grid().RowCount);
            Assert.Equal("Total : ", Control<Label>(frm, "lblTotal").Text);
            Assert.Equal("4|ALTA", Estado(2));
        }

        [Fact]
        public void AbrirDimensionaColoreaYEscribeEstatusCas()
        {
            AbrePlano("1");
            DataGridView grid = Grid();

            // Layout 1 is laid with 3 and 4, which size the grid to 3 rows by 4 columns.
            // CoordenadaX picks the row and CoordenadaY the column: locker 1 at X=0, Y=1 is
            // grid[1, 0], and locker 4 at X=2, Y=3 is grid[3, 2].
            Assert.Equal(3, grid.RowCount);
            Assert.Equal(4, grid.ColumnCount);
            Assert.Equal(Color.Gold, grid[1, 0].Style.BackColor);
            Assert.Equal(Color.Red, grid[1, 1].Style.BackColor);
            Assert.Equal(Color.LightBlue, grid[3, 2].Style.BackColor);
            Assert.Equal(Color.WhiteSmoke, grid[3, 0].Style.BackColor);
            Assert.Contains("Estatus : Baja", grid[1, 1].ToolTipText);
            Assert.Contains("Nombre : Ana Lopez Ruiz", grid[1, 0].ToolTipText);
            Assert.Equal("Espacio Libre", grid[3, 0].ToolTipText);
            // The status name shown must also be written back to EstatusCas.
            Assert.Equal("Baja", BaseDatos.Ejecuta("SELECT EstatusCas FROM GARLAVIOCasilleros WHERE ID=3"));
            // Status 9 is none of 1..5: it keeps the default and not the locker before it.
            Assert.Contains("Estatus : PorAsignar", grid[3, 2].ToolTipText);
            Assert.Equal("PorAsignar", BaseDatos.Ejecuta("SELECT EstatusCas FROM GARLAVIOCasilleros WHERE ID=4"));
        }

        [Fact]
        public void CuentaPorEstatusEnElNivelYAltasEnElPlano()
        {
            AbrePlano("1");
            // Labels run in status order 1 to 5. Level 1 holds statuses 3, 4, 2, 9 and 1, so each
            // of the first four counts 1, and status 9 counts nowhere. The total counts ALTA rows
            // over the whole layout: lockers 1, 2, 4, 5 and 6, but not 3, which is BAJA.
            Assert.Equal(new[] { "(1)", "(1)", "(1)", "(1)", "(0)" }, Cuentas());
            Assert.Equal("Total : 5", Control<Label>(frm, "lblTotal").Text);

            Control<NumericUpDown>(frm, "nudNivel").Value = 2;
            Assert.Equal(new[] { "(0)", "(0)", "(0)", "(0)", "(1)" }, Cuentas());
            // Level 2 holds only locker 5 (status 5, at X=1, Y=1), so only the reserved count
            // moves, and grid[1, 1] now shows it in gray.
            Assert.Equal(Color.Gray, Grid()[1, 1].Style.BackColor);

            // Counts that can't be read leave the labels blank instead of failing.
            BaseDatos.Ejecuta("ALTER TABLE GARLAVIOCasilleros RENAME TO SinCasilleros");
            try
            {
                // Changing the level reloads the counts; the rename makes that read fail.
                Mensajes(() => Control<NumericUpDown>(frm, "nudNivel").Value = 1);
                Assert.Equal("Total : ", Control<Label>(frm, "lblTotal").Text);
            }
            finally
            {
                BaseDatos.Ejecuta("ALTER TABLE SinCasilleros RENAME TO GARLAVIOCasilleros");
            }
        }

        [Fact]
        public void CambiaElEstatusSoloDeLasCeldasSeleccionadas()
        {
            AbrePlano("1");
            DataGridView grid = Grid();
            // grid[2, 0] is locker 2, while grid[0, 1] holds no locker on level 1, so only locker
            // 2 changes: it becomes status 2 with BAJA, and the Baja count rises from 1 to 2.
            grid.ClearSelection();
            grid[2, 0].Selected = true;
            grid[0, 1].Selected = true;
            Control<Button>(frm, "btnBaja").PerformClick();

            Assert.Equal("2|BAJA", Estado(2));
            Assert.Equal("3|ALTA", Estado(1));
            Assert.Equal(Color.Red, grid[2, 0].Style.BackColor);
            Assert.Equal("(2)", Control<Label>(frm, "lblBaja").Text);

            grid.ClearSelection();
            // grid[1, 1] on level 1 is locker 3; Reservado sets its status to 5 and its Estatus
            // back to ALTA.
            grid[1, 1].Selected = true;
            Control<Button>(frm, "btnReservado").PerformClick();
            Assert.Equal("5|ALTA", Estado(3));
        }

        [Fact]
        public void ClicEnUnaCeldaMuestraSuEstatusOEspacioLibre()
        {
            AbrePlano("1");
            // Arguments are (row, column): (1, 1) is locker 3, (0, 0) is empty, and (2, 3) is
            // locker 4 with status 9.
            Assert.Equal("Baja", ClicEnCelda(1, 1));
            Assert.Equal("Espacio Libre", ClicEnCelda(0, 0));
            Assert.Equal("PorAsignar", ClicEnCelda(2, 3));
        }

        [Fact]
        public void ExcelEscribeLasFilasDelNivel()
        {
            AbrePlano("1");
            string[] hoja = Exporta();
            // Three heading lines come before one line per locker on the level. Level 1 has five
            // lockers, status 9 included, and the customer's name is joined from Cte.
            Assert.StartsWith("Seccion :\tCaballeros", hoja[0]);
            Assert.StartsWith("Ubicacion :\tPlanta baja", hoja[1]);
            Assert.Equal("No Casillero\tEstatus\tTipo\tCliente\tNombre\tSocio\tMembresia\tMovimiento\tSaldo", hoja[2]);
            Assert.Equal("7\tAsignado\tChico\t10\tAna Lopez Ruiz\tS-10\tM-1\tRenta\t150", hoja[3]);
            Assert.Equal(3 + 5, hoja.Length);

            // Numbers on levels above 1 go in parentheses.
            Control<NumericUpDown>(frm, "nudNivel").Value = 2;
            hoja = Exporta();
            // Level 2 holds only locker 11, so four lines in all.
            Assert.StartsWith("(11)\tReservado", hoja[3]);
            Assert.Equal(4, hoja.Length);
        }

        [Fact]
        public void UnaActualizacionQueFallaLanzaSqlException()
        {
            // A failed update must surface as SqlException rather than being swallowed.
            Assert.Throws<SqlException>(() => new ConexionDAO().sqlUpdateByID("NoExiste", "EstatusA=1", "ID", "1"));
        }

        // Picks the layout in the picker as a user would, once "Abrir" shows it; null closes it
        // without a choice.
        private void AbrePlano(string plano)
        {
            // A WinForms Timer ticks only while messages are pumped, which happens while the click
            // on btnAbrir waits on the picker. It polls every 50 ms until the picker is visible.
            using (Timer reloj = new Timer())
            {
                reloj.Interval = 50;
                reloj.Tick += delegate
                {
                    foreach (Form abierta in Application.OpenForms)
                    {
                        frmExpCasilleros selector = abierta as frmExpCasilleros;
                        if (selector == null || !selector.Visible)
                            continue;
                        // Stopping first keeps a later tick from acting on the picker a second
                        // time.
                        reloj.Stop();
                        DataGridView lista = Control<DataGridView>(selector, "dgvDetalleCasillero");
                        // An unmatched layout leaves CurrentCell where the picker put it.
                        foreach (DataGridViewRow fila in lista.Rows)
                            if (fila.Cells[0].Value.ToString() == plano)
                                lista.CurrentCell = fila.Cells[0];
                        if (plano == null)
                            selector.Close();
                        else
                            Control<Button>(selector, "button1").PerformClick();
                        return;
                    }
                };
                reloj.Start();
                Control<Button>(frm, "btnAbrir").PerformClick();
            }
        }

        // Runs the action and closes each message box that it shows; returns how many there were.
        private static int Mensajes(Action accion)
        {
            int mensajes = 0;
            // If the action opens no message loop, the timer never ticks and the count stays 0.
            using (Timer reloj = new Timer())
            {
                reloj.Interval = 50;
                reloj.Tick += delegate
                {
                    foreach (Form abierta in Application.OpenForms)
                        if (abierta.Visible && abierta.GetType().Name == "MessageBoxForm")
                        {
                            mensajes++;
                            abierta.Close();
                            // Closing a form changes Application.OpenForms, so the loop stops
                            // there; a later tick catches any further box.
                            return;
                        }
                };
                reloj.Start();
                accion();
            }
            return mensajes;
        }

        private string ClicEnCelda(int fila, int columna)
        {
            // OnCellClick is protected, so it is invoked to raise CellClick as a mouse click
            // would. The event args take the column first.
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Grid(), new object[] { new DataGridViewCellEventArgs(columna, fila) });
            return Control<Label>(frm, "lblEstatus").Text;
        }

        private string[] Exporta()
        {
            // The export writes its file's path to the console, and that path is captured here to
            // read the sheet back.
            StringWriter salida = new StringWriter();
            TextWriter consola = Console.Out;
            Console.SetOut(salida);
            try
            {
                Control<Button>(frm, "btnExcel").PerformClick();
            }
            finally
            {
                Console.SetOut(consola);
            }
            // Trim drops the newline after the path.
            return File.ReadAllLines(salida.ToString().Trim());
        }

        private string[] Cuentas()
        {
            List<string> cuentas = new List<string>();
            foreach (string nombre in new[] { "lblSinCasillero", "lblBaja", "lblAsignado", "lblDisponible", "lblReservado" })
                cuentas.Add(Control<Label>(frm, nombre).Text);
            return cuentas.ToArray();
        }

        private static string Estado(int id)
        {
            // The status code and Estatus are joined into one string, such as "4|ALTA", so a
            // single scalar query checks both.
            return (string)BaseDatos.Ejecuta("SELECT CONVERT(varchar, EstatusA) + '|' + Estatus FROM GARLAVIOCasilleros WHERE ID=" + id);
        }

        private static string[] Planos(DataGridView lista)
        {
            List<string> planos = new List<string>();
            foreach (DataGridViewRow fila in lista.Rows)
                planos.Add(fila.Cells[0].Value.ToString());
            return planos.ToArray();
        }

        private DataGridView Grid()
        {
            return Control<DataGridView>(frm, "dgvCasilleros");
        }

        private static T Control<T>(Form form, string nombre) where T : Control
        {
            // Searches nested containers too; a missing name throws on [0].
            return (T)form.Controls.Find(nombre, true)[0];
        }
    }
}
