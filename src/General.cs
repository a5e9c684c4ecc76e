/*
 * Colours, counts and exports a grid of lockers on a plan. Each GARLAVIOCasilleros row places a
 * locker at grid row CoordenadaX and grid column CoordenadaY, and most queries filter by PlanoID
 * and Orden (the level). formatDataGridViewVista clears every tooltip through limpiatool. It then
 * colours each locker's cell by EstatusA, writes a label into EstatusCas and builds a tooltip.
 * cambiaEstatusGrid writes a new EstatusA for the selected cells, while actualizaTablaSQL copies
 * EstatusA into cell values that formatDataGridView reads. The remaining methods count lockers,
 * look up one cell, or copy a level's detail rows into a new Excel workbook.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace GARLAVIO
{
    class General
    {
        /// <summary>
        /// conexion is used only for the sqlUpdateByID calls; ConexionSQL supplies the connection
        /// for every query adapter in this class.
        /// </summary>
        ConexionDAO conexion = new ConexionDAO();
        SQLConexion ConexionSQL = new SQLConexion();

        /// <summary>
        /// Colours every cell by its Value compared as a string. ForeColor is set equal to
        /// BackColor, so any text is hidden and only the colour shows. Both selection colours are
        /// colorLetra, so a selected cell shows as a solid LightSteelBlue or WhiteSmoke block.
        /// </summary>
        public void formatDataGridView(DataGridView dgv, bool usuario)
        {
            Color Casillero;
            Color colorLetra = usuario ? Color.LightSteelBlue : Color.WhiteSmoke;
            Color superficie = Color.WhiteSmoke;

            for (int cI = 0; cI < dgv.ColumnCount; cI++)
            {
                for (int cJ = 0; cJ < dgv.RowCount; cJ++)
                {
                    // A null Value casts to null and falls to the WhiteSmoke branch, as does any
                    // text other than "1".
                    if ((string)dgv[cI, cJ].Value == "1")
                    {
                        Casillero = usuario ? Color.DarkGray : Color.LightBlue;
                    }
                    else
                        Casillero = superficie;

                    dgv.Rows[cJ].Cells[cI].Style.ForeColor = Casillero;
                    dgv.Rows[cJ].Cells[cI].Style.BackColor = Casillero;
                    dgv.Rows[cJ].Cells[cI].Style.SelectionBackColor = colorLetra;
                    dgv.Rows[cJ].Cells[cI].Style.SelectionForeColor = colorLetra;
                }
            }
        }

        /// <summary>
        /// Reads one plan's lockers on one level and handles each row in turn: it paints the cell,
        /// stores the matching label in EstatusCas and sets the tooltip. Cells with no locker row
        /// keep the "Espacio Libre" tooltip from limpiatool, and their colours are left as they
        /// were.
        /// </summary>
        public void formatDataGridViewVista(DataGridView dgv, bool usuario, String nivel, String planoID)
        {
            string estatus = "";
            Color Casillero = Color.WhiteSmoke;
            Color colorLetra = usuario ? Color.LightSteelBlue : Color.WhiteSmoke;

            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            // Tooltips are reset first so that only cells backed by a locker row end up showing
            // locker details.
            limpiatool(dgv);
            SqlDataAdapter da;
            int rw, cl;

            // Each locker starts from "PorAsignar", the text that an unknown status keeps.
            String EstatusCas = "PorAsignar";
            // Each name part is wrapped in ISNULL because the LEFT OUTER JOIN yields NULLs when no
            // Cte row matches, and concatenating a NULL would make the whole Nombre NULL. With all
            // three parts missing, Nombre becomes two spaces.
            String vMostrar = "SELECT ID,Casillero,CoordenadaX,CoordenadaY,EstatusCas,EstatusA,Orden,GARLAVIOCasilleros.Cliente,GARLAVIOCasilleros.Membresia,casillerotag,ISNULL(PersonalNombres,'') +' '+ISNULL(PersonalApellidoPaterno,'')+' '+ISNULL(PersonalApellidoMaterno,'') AS Nombre,Socio, Cilindro";

            try
            {

                vMostrar = vMostrar + " FROM GARLAVIOCasilleros LEFT OUTER JOIN Cte ON GARLAVIOCasilleros.Cliente=Cte.Cliente WHERE PlanoID=@planoID AND  Orden=@nivel";
                da = new SqlDataAdapter(vMostrar, ConexionSQL.Conexion());
                da.SelectCommand.Parameters.AddWithValue("@planoID", planoID);
                da.SelectCommand.Parameters.AddWithValue("@nivel", nivel);
                da.Fill(ds, "GrupoArea");
                dt = ds.Tables["GrupoArea"];

                foreach (DataRow fila in dt.Rows)
                {
                    // CoordenadaX indexes the grid row and CoordenadaY the column, so X=2, Y=5
                    // paints dgv[5, 2], column 5 of row 2. Coordinates outside the grid make the
                    // indexer throw an ArgumentOutOfRangeException, which is not a SqlException
                    // and so leaves this method.
                    rw = int.Parse(fila["CoordenadaX"].ToString());
                    cl = int.Parse(fila["CoordenadaY"].ToString());
                    estatus = fila["EstatusA"].ToString();
                    EstatusCas = "PorAsignar";

                    // Codes map to a colour and label: 1 DarkGray "Sin Casillero", 2 Red "Baja", 3
                    // Gold "Asignado", 4 YellowGreen "Disponible", 5 Gray "Reservado". Any other
                    // text, including "" from a NULL, paints LightBlue.
                    if (estatus == "1")
                    {
                        Casillero = Color.DarkGray;
                        EstatusCas = "Sin Casillero";
                    }
                    else if (estatus == "2")
                    {
                        Casillero = Color.Red;
                        EstatusCas = "Baja";
                    }
                    else if (estatus == "3")
                    {
                        Casillero = Color.Gold;
                        EstatusCas = "Asignado";
                    }
                    else if (estatus == "4")
                    {
                        Casillero = Color.YellowGreen;
                        EstatusCas = "Disponible";
                    }
                    else if (estatus == "5")
                    {
                        Casillero = Color.Gray;
                        EstatusCas = "Reservado";
                    }
                    else
                        Casillero = Color.LightBlue;

                    dgv[cl, rw].Style.ForeColor = Casillero;
                    dgv[cl, rw].Style.BackColor = Casillero;
                    dgv[cl, rw].Style.SelectionBackColor = colorLetra;
                    dgv[cl, rw].Style.SelectionForeColor = colorLetra;

                    // EstatusCas is rewritten for every row each time a level is shown.
                    // cambiaEstatusGrid changes EstatusA without touching this column, so
                    // EstatusCas matches EstatusA as of the last display.
                    conexion.sqlUpdateByID("GARLAVIOCasilleros", "EstatusCas='" + EstatusCas + "'", "ID", fila["ID"].ToString());

                    // The query selects casillerotag while this reads CasilleroTag; DataRow lookup
                    // by name falls back to a case-insensitive match, so both name the same
                    // column. DBNull values print as empty text.
                    dgv[cl, rw].ToolTipText = "Casillero : " + fila["CasilleroTag"] + "\nEstatus : " + EstatusCas +
                                              "\nSocio : " + fila["Socio"] + "\nNombre : " + fila["Nombre"] +
                                              "\nMembresia : " + fila["Membresia"] + "\nCilindro : " + fila["Cilindro"];

                }

            }
            catch (SqlException ex)
            {
                // A SQL error is shown in a message box; cells already painted before the failure
                // keep their new colours.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the count of lockers on one plan and level whose EstatusA equals valor, in
        /// parentheses: 12 matching rows give "(12)", and a failed query gives "()".
        /// </summary>
        public String cuentaDataGridView(DataGridView dgv, String valor, String planoID, String nivel)
        {
            String cuenta = valorConsulta("SELECT count(0) FROM GARLAVIOCasilleros WHERE PlanoID=@planoID AND EstatusA=@valor AND Orden=@nivel",
                new SqlParameter("@planoID", planoID),
                new SqlParameter("@valor", valor),
                new SqlParameter("@nivel", nivel));
            return "(" + cuenta + ")";
        }

        /// <summary>
        /// Runs a parameterised query and returns the first column of the first row as text. No
        /// rows, no columns or a SqlException all give "", and DBNull also becomes "" through
        /// ToString. The parameters join this command's collection, so callers build new
        /// SqlParameter objects for every call, as actualizaTablaSQL does.
        /// </summary>
        private String valorConsulta(String consulta, params SqlParameter[] parametros)
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(consulta, ConexionSQL.Conexion());
                da.SelectCommand.Parameters.AddRange(parametros);
                DataTable dt = new DataTable();
                da.Fill(dt);
                return (dt.Rows.Count > 0 && dt.Columns.Count > 0) ? dt.Rows[0][0].ToString() : "";
            }
            catch (SqlException)
            {
                return "";
            }
        }

        /// <summary>
        /// For each locker of the plan and level whose cell is selected, writes EstatusA=valor and
        /// an Estatus text, then repaints the cell with the colours formatDataGridViewVista uses.
        /// Selected cells without a locker row are skipped.
        /// </summary>
        public void cambiaEstatusGrid(DataGridView dgv, int valor, bool usuario, String planoID, String nivel)
        {
            // Declared outside the loop: with valor outside 1 to 5 no branch assigns it, so every
            // selected cell is painted WhiteSmoke while EstatusA is still written.
            Color Casillero = Color.WhiteSmoke;
            Color colorLetra = usuario ? Color.LightSteelBlue : Color.WhiteSmoke;

            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            SqlDataAdapter da;
            // Only valor 2 gives BAJA; 1, 3, 4 and 5 all store ALTA, the value
            // cuentaEtiquetaCasilleros counts.
            string vEstatus = valor != 2 ? "ALTA" : "BAJA";

            try
            {
                da = new SqlDataAdapter("SELECT ID,Casillero,CoordenadaX,CoordenadaY,EstatusA,Orden,Cliente,Membresia,casillerotag FROM GARLAVIOCasilleros WHERE PlanoID=@planoID  AND  Orden=@nivel", ConexionSQL.Conexion());
                da.SelectCommand.Parameters.AddWithValue("@planoID", planoID);
                da.SelectCommand.Parameters.AddWithValue("@nivel", nivel);
                da.Fill(ds, "GrupoArea");
                dt = ds.Tables["GrupoArea"];

                foreach (DataRow fila in dt.Rows)
                {
                    int rw = int.Parse(fila["CoordenadaX"].ToString());
                    int cl = int.Parse(fila["CoordenadaY"].ToString());

                    if (dgv[cl, rw].Selected)
                    {
                        if (valor == 1)
                            Casillero = Color.DarkGray;
                        else if (valor == 2)
                            Casillero = Color.Red;
                        else if (valor == 3)
                            Casillero = Color.Gold;
                        else if (valor == 4)
                            Casillero = Color.YellowGreen;
                        else if (valor == 5)
                            Casillero = Color.Gray;

                        // EstatusA is placed unquoted as a number and Estatus inside single
                        // quotes. EstatusCas keeps its old label until formatDataGridViewVista
                        // runs again.
                        conexion.sqlUpdateByID("GARLAVIOCasilleros", "EstatusA=" + valor + ",Estatus='" + vEstatus + "'", "ID", fila["ID"].ToString());

                        dgv[cl, rw].Style.ForeColor = Casillero;
                        dgv[cl, rw].Style.BackColor = Casillero;
                        dgv[cl, rw].Style.SelectionBackColor = colorLetra;
                        dgv[cl, rw].Style.SelectionForeColor = colorLetra;

                    }
                }

            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True when a locker exists at (row, col) on the given level; when the query fails its
        /// error is shown and the result is false.
        /// </summary>
        public Boolean existeData(DataGridView dgv, int row, int col, String planoID, String nivel)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            SqlDataAdapter da;
            Boolean band = false;

            try
            {
                da = new SqlDataAdapter("SELECT Casillero,CoordenadaX,CoordenadaY,EstatusA,Orden,Cliente,Membresia,casillerotag, Cilindro FROM GARLAVIOCasilleros WHERE PlanoID=@planoID  AND  Orden=@nivel", ConexionSQL.Conexion());
                da.SelectCommand.Parameters.AddWithValue("@planoID", planoID);
                da.SelectCommand.Parameters.AddWithValue("@nivel", nivel);
                da.Fill(ds, "GrupoArea");
                dt = ds.Tables["GrupoArea"];

                // Loads every locker of the level and stops at the first row whose coordinates
                // match.
                foreach (DataRow fila in dt.Rows)
                {
                    // Coordinates are compared as "X,Y" text, so row 1, col 12 ("1,12") cannot
                    // match row 11, col 2 ("11,2").
                    if (fila["CoordenadaX"].ToString() + "," + fila["CoordenadaY"].ToString() ==
                        row.ToString() + "," + col.ToString())
                    {
                        band = true;
                        break;
                    }
                    else
                        band = false;
                }

            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message);
            }

            return band;
        }

        /// <summary>
        /// Returns the EstatusA of the locker at (row, col), or 0 when there is none or the query
        /// fails, whose error is shown.
        /// </summary>
        public int existeDatabyValue(DataGridView dgv, int row, int col,String planoID, String nivel)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            SqlDataAdapter da;
            int band = 0;

            try
            {
                da = new SqlDataAdapter("SELECT Casillero,CoordenadaX,CoordenadaY,EstatusA,Orden,Cliente,Membresia,casillerotag FROM GARLAVIOCasilleros WHERE PlanoID=@planoID  AND  Orden=@nivel", ConexionSQL.Conexion());
                da.SelectCommand.Parameters.AddWithValue("@planoID", planoID);
                da.SelectCommand.Parameters.AddWithValue("@nivel", nivel);
                da.Fill(ds, "GrupoArea");
                dt = ds.Tables["GrupoArea"];

                foreach (DataRow fila in dt.Rows)
                {
                    if (fila["CoordenadaX"].ToString() + "," + fila["CoordenadaY"].ToString() ==
                        row.ToString() + "," + col.ToString())
                    {
                        // A stored EstatusA of 0 reads the same as no locker. A NULL gives "",
                        // which int.Parse rejects with a FormatException that leaves the method.
                        band = int.Parse(fila["EstatusA"].ToString());
                        break;
                    }
                    else
                        band = 0;
                }

            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message);
            }

            return band;
        }

        /// <summary>
        /// Counts ALTA lockers on every level of the layout; a failed query returns "", as the
        /// counts per status do.
        /// </summary>
        public String cuentaEtiquetaCasilleros(DataGridView dgv, String planoID)
        {
            int cuentacadena = 0;

            // TryParse turns the "" that valorConsulta returns on failure into the "" result. A
            // count of 37 comes back as "37", without the parentheses cuentaDataGridView adds. No
            // Orden filter is applied, so all levels of the plan are counted.
            if (!int.TryParse(valorConsulta("SELECT Count(0) FROM GARLAVIOCasilleros WHERE PlanoID=@planoID AND Estatus='ALTA'",
                new SqlParameter("@planoID", planoID)), out cuentacadena))
                return "";

            return cuentacadena.ToString();
        }

        /// <summary>
        /// Sets the same tooltip on every cell and changes no colours or values.
        /// </summary>
        public void limpiatool(DataGridView dgv)
        {
            int cl, rw;

            for (cl = 0; cl < dgv.ColumnCount; cl++)
            {
                for (rw = 0; rw < dgv.RowCount; rw++)
                {
                    dgv[cl, rw].ToolTipText = "Espacio Libre";
                }
            }
        }

        /// <summary>
        /// For every cell that has a locker on plan ID at its coordinates, copies that locker's
        /// EstatusA text into the cell Value; other cells keep their previous Value. Each cell
        /// costs one count query plus one more when a locker exists, so a 10 by 10 grid issues
        /// between 100 and 200 queries.
        /// </summary>
        public void actualizaTablaSQL(DataGridView dgv, String ID)
        {

            String cuenta, vFind, vEstatusA;

            int cl, rw;

            for (cl = 0; cl < dgv.ColumnCount; cl++)
            {
                for (rw = 0; rw < dgv.RowCount; rw++)
                {
                    // No Orden filter is applied, so when several levels share these coordinates,
                    // whichever row the server returns first supplies EstatusA.
                    vFind = " FROM GARLAVIOCasilleros WHERE PlanoID=@planoID  AND CoordenadaX=@coordenadaX AND CoordenadaY=@coordenadaY";

                    cuenta = valorConsulta("SELECT Count(0)" + vFind,
                        new SqlParameter("@planoID", ID),
                        new SqlParameter("@coordenadaX", rw),
                        new SqlParameter("@coordenadaY", cl));
                    // A failed count query gives "", and int.Parse throws a FormatException out of
                    // this method.
                    if (int.Parse(cuenta) > 0)
                    {
                        vEstatusA = valorConsulta("SELECT EstatusA" + vFind,
                            new SqlParameter("@planoID", ID),
                            new SqlParameter("@coordenadaX", rw),
                            new SqlParameter("@coordenadaY", cl));

                        dgv[cl, rw].Value = vEstatusA;
                    }

                }
            }
        }

        /// <summary>
        /// Starts a visible Excel instance and fills a new workbook's active sheet with the level's
        /// rows from GARLAVIODetalleCasilleros. Rows 1 and 2 hold Seccion and Ubicacion, row 3 the
        /// headers, and the data follows.
        /// </summary>
        public void enviarExcel(DataGridView dgv, String planoID, String nivel)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            SqlDataAdapter da;
            Microsoft.Office.Interop.Excel.Application excelApp;
            Microsoft.Office.Interop.Excel._Workbook workbook;
            Microsoft.Office.Interop.Excel._Worksheet worksheet;
            Microsoft.Office.Interop.Excel.Range rango;

            // Data starts at sheet row 4 because rows 1 to 3 receive the section, location and
            // header lines after the loop.
            int cont = 4;

            try
            {
                da = new SqlDataAdapter("SELECT * FROM GARLAVIODetalleCasilleros WHERE PlanoID=@planoID  AND  Orden=@nivel", ConexionSQL.Conexion());
                da.SelectCommand.Parameters.AddWithValue("@planoID", planoID);
                da.SelectCommand.Parameters.AddWithValue("@nivel", nivel);
                da.Fill(ds, "GrupoArea");
                dt = ds.Tables["GrupoArea"];

                excelApp = new Microsoft.Office.Interop.Excel.Application();
                excelApp.Visible = true;

                workbook = excelApp.Workbooks.Add(Type.Missing);
                worksheet = (Microsoft.Office.Interop.Excel._Worksheet)workbook.ActiveSheet;

                foreach (DataRow fila in dt.Rows)
                {
                    // Level "1" writes the locker number as is; other levels wrap it, so 15
                    // becomes "(15)".
                    worksheet.Cells[cont, 1] =
                        (nivel == "1" ? fila["No Casillero"] : ("(" + fila["No Casillero"] + ")"));
                    worksheet.Cells[cont, 2] = fila["Estatus"];
                    worksheet.Cells[cont, 3] = fila["Tipo"];
                    worksheet.Cells[cont, 4] = fila["Cliente"];
                    worksheet.Cells[cont, 5] = fila["Nombre"];
                    worksheet.Cells[cont, 6] = fila["Socio"];
                    worksheet.Cells[cont, 7] = fila["Membresia"];
                    worksheet.Cells[cont, 8] = fila["Movimiento"];
                    worksheet.Cells[cont, 9] = fila["Saldo"];
                    // Rewritten on every row, so the values of the last row remain. With no rows
                    // these cells stay blank apart from the labels in column A.
                    worksheet.Cells[1, 2] = fila["Seccion"];
                    worksheet.Cells[2, 2] = fila["Ubicacion"];
                    cont++;
                }

                worksheet.Cells[1, 1] = "Seccion :";
                worksheet.Cells[2, 1] = "Ubicacion :";
                worksheet.Cells[3, 1] = "No Casillero";
                worksheet.Cells[3, 2] = "Estatus";
                worksheet.Cells[3, 3] = "Tipo";
                worksheet.Cells[3, 4] = "Cliente";
                worksheet.Cells[3, 5] = "Nombre";
                worksheet.Cells[3, 6] = "Socio";
                worksheet.Cells[3, 7] = "Membresia";
                worksheet.Cells[3, 8] = "Movimiento";
                worksheet.Cells[3, 9] = "Saldo";
                // Rows 1 and 2 form a title band: bold and font colour over a wide range, fill
                // only over A1:I2. Columns A to C of rows 3 to 200 are centred.
                worksheet.get_Range("A1", "BX2").Font.Bold = true;
                worksheet.get_Range("A1", "CX2").Font.ColorIndex = 2;
                rango = worksheet.get_Range("A1", "I2");
                rango.Interior.ColorIndex = 49;
                worksheet.get_Range("A3", "C200").HorizontalAlignment =
                    Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;

                rango = worksheet.get_Range("A1", "I2");
                rango.EntireColumn.AutoFit();

                excelApp.Visible = true;
                // UserControl = true leaves Excel open for the user once this method returns.
                excelApp.UserControl = true;
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled here; Excel automation errors propagate to the
                // caller.
                MessageBox.Show(ex.Message);
            }

        }
    }
}
