using System;
using System.Data.SqlClient;

namespace GARLAVIO
{
    /// <summary>
    /// Writes to the locker database; the SET text is the caller's SQL, the id value a parameter.
    /// </summary>
    class ConexionDAO
    {
        SQLConexion ConexionSQL = new SQLConexion();

        public void sqlUpdateByID(String tabla, String campos, String campoID, String valorID)
        {
            using (SqlConnection cn = ConexionSQL.Conexion())
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + tabla + " SET " + campos + " WHERE " + campoID + "=@" + campoID, cn);
                cmd.Parameters.AddWithValue("@" + campoID, valorID);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
