using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GARLAVIO.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer, built with the solution) on the port of the
    /// program's settings, with sql/schema.sql on a new database file, for all the tests.
    /// </summary>
    public class BaseDatos : IDisposable
    {
        private Process servidor;

        public BaseDatos()
        {
            DirectoryInfo salida = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            string raiz = salida.Parent.Parent.Parent.Parent.Parent.FullName;
            string archivo = Path.Combine(Path.GetTempPath(), "GARLAVIO-" + Guid.NewGuid().ToString("N") + ".db");
            string puerto = ConfigurationManager.AppSettings["Servidor"].Split(',')[1];
            ProcessStartInfo inicio = new ProcessStartInfo("dotnet",
                "\"" + Path.Combine(raiz, "stubs", "SqlServer", "bin", salida.Parent.Name, "net10.0", "SqlServer.dll") + "\" " +
                puerto + " \"" + archivo + "\" \"" + Path.Combine(raiz, "sql", "schema.sql") + "\"");
            inicio.UseShellExecute = false;
            inicio.RedirectStandardOutput = true;
            servidor = Process.Start(inicio);
            // The stand-in prints its first line once it listens.
            servidor.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Lays the same data anew before each test: three layouts, one customer, and on layout 1
        /// five lockers on level 1 (one with the unknown status 9) and one on level 2.
        /// </summary>
        public static void Datos()
        {
            Ejecuta("DELETE FROM GARLAVIOCasilleros; DELETE FROM CasillerosXML; DELETE FROM Cte;" +
                "INSERT INTO CasillerosXML VALUES (1,'Caballeros','Planta baja',3,4,6);" +
                "INSERT INTO CasillerosXML VALUES (2,'Damas','Planta alta',2,2,0);" +
                "INSERT INTO CasillerosXML VALUES (12,'Alberca','Exterior',1,1,0);" +
                "INSERT INTO Cte VALUES (10,'S-10','Ana','Lopez','Ruiz');" +
                "INSERT INTO GARLAVIOCasilleros (ID,PlanoID,Casillero,CasilleroTag,CoordenadaX,CoordenadaY,Orden,EstatusA,Estatus,Cliente,Membresia,Tipo,Movimiento,Saldo) VALUES " +
                "(1,1,7,'C-7',0,1,1,3,'ALTA',10,'M-1','Chico','Renta',150)," +
                "(2,1,8,'C-8',0,2,1,4,'ALTA',NULL,NULL,'Chico',NULL,0)," +
                "(3,1,9,'C-9',1,1,1,2,'BAJA',NULL,NULL,'Grande',NULL,0)," +
                "(4,1,10,'C-10',2,3,1,9,'ALTA',NULL,NULL,'Chico',NULL,0)," +
                "(5,1,11,'C-11',1,1,2,5,'ALTA',NULL,NULL,'Chico',NULL,0)," +
                "(6,1,12,'C-12',2,0,1,1,'ALTA',NULL,NULL,'Chico',NULL,0)");
        }

        public static object Ejecuta(string sql)
        {
            using (SqlConnection cn = new SQLConexion().Conexion())
            {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteScalar();
            }
        }

        public void Dispose()
        {
            servidor.Kill();
            servidor.WaitForExit();
        }
    }

    [CollectionDefinition("BaseDatos")]
    public class ColeccionBaseDatos : ICollectionFixture<BaseDatos>
    {
    }
}
