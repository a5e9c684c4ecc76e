// Stand-in for Microsoft Excel and its interop assembly, which can't be had here: only the members
// General.enviarExcel uses. It keeps the cells the program writes and, when the program hands the
// shown workbook to the user (Visible and UserControl true), writes the active sheet as
// tab-separated text to a file in the temp folder and prints that file's path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign
    {
        xlHAlignCenter = -4108
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool Visible { get; set; }

        public Workbooks Workbooks { get; private set; }

        public bool UserControl
        {
            set
            {
                if (Visible && value && Workbooks.Activo != null)
                {
                    string archivo = Path.Combine(Path.GetTempPath(), "GARLAVIO-" + Guid.NewGuid().ToString("N") + ".xls.txt");
                    File.WriteAllText(archivo, Workbooks.Activo.Hoja.Texto());
                    Console.WriteLine(archivo);
                }
            }
        }
    }

    public class Workbooks
    {
        internal _Workbook Activo;

        public _Workbook Add(object plantilla)
        {
            Activo = new _Workbook();
            return Activo;
        }
    }

    public class _Workbook
    {
        internal readonly _Worksheet Hoja = new _Worksheet();

        public object ActiveSheet
        {
            get { return Hoja; }
        }
    }

    public class _Worksheet
    {
        private readonly Dictionary<long, object> celdas = new Dictionary<long, object>();

        public _Worksheet()
        {
            Cells = new Range(this);
        }

        public Range Cells { get; private set; }

        /// <summary>
        /// Both corners are ignored and the range is tied to the whole sheet, unlike Excel, whose
        /// range covers only the cells between them.
        /// </summary>
        public Range get_Range(object desde, object hasta)
        {
            return new Range(this);
        }

        internal object Celda(int fila, int columna)
        {
            object valor;
            return celdas.TryGetValue(((long)fila << 32) | (uint)columna, out valor) ? valor : null;
        }

        internal void Celda(int fila, int columna, object valor)
        {
            celdas[((long)fila << 32) | (uint)columna] = valor;
        }

        // Rows 1 to the last written, columns 1 to the last written, cells split by tabs.
        internal string Texto()
        {
            int filas = 0, columnas = 0;
            foreach (long clave in celdas.Keys)
            {
                filas = Math.Max(filas, (int)(clave >> 32));
                columnas = Math.Max(columnas, (int)(clave & 0xFFFFFFFF));
            }
            StringBuilder texto = new StringBuilder();
            for (int fila = 1; fila <= filas; fila++)
            {
                for (int columna = 1; columna <= columnas; columna++)
                {
                    if (columna > 1)
                        texto.Append('\t');
                    texto.Append(Celda(fila, columna));
                }
                texto.Append("\r\n");
            }
            return texto.ToString();
        }
    }

    public class Range
    {
        private readonly _Worksheet hoja;

        internal Range(_Worksheet hoja)
        {
            this.hoja = hoja;
            // Font, Interior and HorizontalAlignment are only stored here and never reach the
            // cells or Texto's output, whereas Excel formats the cells.
            Font = new Font();
            Interior = new Interior();
        }

        public object this[object fila, object columna]
        {
            set { hoja.Celda(Convert.ToInt32(fila), Convert.ToInt32(columna), value); }
        }

        public Font Font { get; private set; }

        public Interior Interior { get; private set; }

        public object HorizontalAlignment { get; set; }

        public Range EntireColumn
        {
            get { return this; }
        }

        /// <summary>
        /// Returns true without measuring anything, where Excel widens the columns to fit their
        /// contents.
        /// </summary>
        public object AutoFit()
        {
            return true;
        }
    }

    public class Font
    {
        public object Bold { get; set; }

        public object ColorIndex { get; set; }
    }

    public class Interior
    {
        public object ColorIndex { get; set; }
    }
}
