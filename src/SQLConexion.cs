using System;
using System.Configuration;
using System.Data.SqlClient;

namespace GARLAVIO
{
    /// <summary>
    /// Builds a new connection to the locker database from the program's settings; the password
    /// setting holds the code that DecryptAlgoritmo reads.
    /// </summary>
    class SQLConexion
    {
        DecryptAlgoritmo decrypt = new DecryptAlgoritmo();

        public SqlConnection Conexion()
        {
            SqlConnectionStringBuilder cadena = new SqlConnectionStringBuilder();
            cadena.DataSource = ConfigurationManager.AppSettings["Servidor"];
            cadena.InitialCatalog = ConfigurationManager.AppSettings["BaseDatos"];
            cadena.UserID = ConfigurationManager.AppSettings["Usuario"];
            cadena.Password = decrypt.PassDecrypt(ConfigurationManager.AppSettings["Password"]);
            return new SqlConnection(cadena.ConnectionString);
        }
    }
}
