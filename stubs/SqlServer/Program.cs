// Stand-in for Microsoft SQL Server, which can't be had here. It listens on 127.0.0.1 and speaks
// as much TDS 7.4 as the program's SqlClient uses: PRELOGIN without encryption, LOGIN7 (any login
// is accepted), SQL batches and RPC calls of sp_executesql with nvarchar and int parameters. Every
// statement goes to SQLite (Microsoft.Data.Sqlite) on the database file named at the start, after
// rewriting the T-SQL that SQLite lacks: ISNULL(a, b), CONVERT(varchar, x) and + joining strings.
// Usage: SqlServer PORT DATABASE-FILE [SQL-FILE ...]; each file is run first, in batches split by GO.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    const int TamanoPaquete = 4096;
    const ushort DoneMas = 0x01, DoneError = 0x02, DoneCuenta = 0x10, DoneAtencion = 0x20;
    static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly object Candado = new object();
    static string cadenaSqlite;

    static void Main(string[] args)
    {
        int puerto = int.Parse(args[0]);
        cadenaSqlite = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
        for (int i = 2; i < args.Length; i++)
        {
            foreach (string lote in Regex.Split(File.ReadAllText(args[i]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (lote.Trim().Length == 0)
                    continue;
                try
                {
                    lock (Candado)
                    {
                        using var cn = new SqliteConnection(cadenaSqlite);
                        cn.Open();
                        using var cmd = cn.CreateCommand();
                        cmd.CommandText = TraduceTSql(lote);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqliteException ex)
                {
                    Console.Error.WriteLine(args[i] + ": " + ex.Message);
                }
            }
        }

        var escucha = new TcpListener(IPAddress.Loopback, puerto);
        escucha.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1," + puerto + ", SQLite " + args[1]);
        while (true)
        {
            TcpClient cliente = escucha.AcceptTcpClient();
            new Thread(() => Atiende(cliente)) { IsBackground = true }.Start();
        }
    }

    static void Atiende(TcpClient cliente)
    {
        using (cliente)
        {
            NetworkStream red = cliente.GetStream();
            try
            {
                byte tipo;
                byte[] datos;
                while ((datos = LeeMensaje(red, out tipo)) != null)
                {
                    switch (tipo)
                    {
                        case 0x12: Envia(red, PreLogin()); break;
                        // Any login name and password are accepted without a check, where SQL
                        // Server refuses a wrong one.
                        case 0x10: Envia(red, Login()); break;
                        case 0x01: Envia(red, Lote(datos)); break;
                        case 0x03: Envia(red, Rpc(datos)); break;
                        case 0x06: Envia(red, Done(0xFD, DoneAtencion, 0)); break;
                        // Other message types, such as bulk load or transaction manager requests,
                        // get an error here, though SQL Server handles them.
                        default: Envia(red, Error("TDS message type " + tipo + " is not supported", 0xFD)); break;
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }

    // A message is one or more packets; the last has the EOM bit in its status.
    static byte[] LeeMensaje(Stream red, out byte tipo)
    {
        var mensaje = new MemoryStream();
        byte[] cabecera = new byte[8];
        tipo = 0;
        while (true)
        {
            if (!LeeTodo(red, cabecera))
                return null;
            tipo = cabecera[0];
            byte[] cuerpo = new byte[((cabecera[2] << 8) | cabecera[3]) - 8];
            if (!LeeTodo(red, cuerpo))
                return null;
            mensaje.Write(cuerpo, 0, cuerpo.Length);
            if ((cabecera[1] & 0x01) != 0)
                return mensaje.ToArray();
        }
    }

    static bool LeeTodo(Stream red, byte[] buffer)
    {
        for (int leidos = 0, n; leidos < buffer.Length; leidos += n)
            if ((n = red.Read(buffer, leidos, buffer.Length - leidos)) == 0)
                return false;
        return true;
    }

    static void Envia(Stream red, byte[] datos)
    {
        int paquete = 1;
        for (int desde = 0; desde < datos.Length || desde == 0; desde += TamanoPaquete - 8)
        {
            int n = Math.Min(TamanoPaquete - 8, datos.Length - desde);
            bool ultimo = desde + n >= datos.Length;
            byte[] cabecera = { 0x04, (byte)(ultimo ? 0x01 : 0x00), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, (byte)paquete++, 0 };
            red.Write(cabecera, 0, 8);
            red.Write(datos, desde, n);
            if (ultimo)
                break;
        }
        red.Flush();
    }

    // Options VERSION, ENCRYPTION (not supported), INSTOPT (instance matches) and MARS (off).
    static byte[] PreLogin()
    {
        return new byte[]
        {
            0x00, 0, 21, 0, 6,
            0x01, 0, 27, 0, 1,
            0x02, 0, 28, 0, 1,
            0x04, 0, 29, 0, 1,
            0xFF,
            16, 0, 0x07, 0xD0, 0, 0,
            0x02,
            0x00,
            0x00
        };
    }

    static byte[] Login()
    {
        var s = new BinaryWriter(new MemoryStream());
        // The client is told the database is GARLAVIO whatever catalog its login asked for, and
        // the packet size is fixed at 4096, whereas SQL Server switches to the requested database
        // and works with the client's requested packet size.
        CambioEntorno(s, 1, Texto8("GARLAVIO"), Texto8("master"));
        CambioEntorno(s, 7, Bytes8(Intercalacion), new byte[] { 0 });
        CambioEntorno(s, 4, Texto8(TamanoPaquete.ToString()), Texto8(TamanoPaquete.ToString()));
        byte[] nombre = Texto8("Microsoft SQL Server");
        s.Write((byte)0xAD);
        s.Write((ushort)(1 + 4 + nombre.Length + 4));
        s.Write((byte)1);
        s.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        s.Write(nombre);
        s.Write(new byte[] { 16, 0, 0x07, 0xD0 });
        s.Write(Done(0xFD, 0, 0));
        return ((MemoryStream)s.BaseStream).ToArray();
    }

    static void CambioEntorno(BinaryWriter s, byte tipo, byte[] nuevo, byte[] anterior)
    {
        s.Write((byte)0xE3);
        s.Write((ushort)(1 + nuevo.Length + anterior.Length));
        s.Write(tipo);
        s.Write(nuevo);
        s.Write(anterior);
    }

    static byte[] Texto8(string texto)
    {
        byte[] b = Encoding.Unicode.GetBytes(texto);
        byte[] r = new byte[b.Length + 1];
        r[0] = (byte)texto.Length;
        b.CopyTo(r, 1);
        return r;
    }

    static byte[] Bytes8(byte[] b)
    {
        byte[] r = new byte[b.Length + 1];
        r[0] = (byte)b.Length;
        b.CopyTo(r, 1);
        return r;
    }

    // SQL batch: ALL_HEADERS, then the statement text in UTF-16.
    static byte[] Lote(byte[] datos)
    {
        int cabeceras = BitConverter.ToInt32(datos, 0);
        return Ejecuta(Encoding.Unicode.GetString(datos, cabeceras, datos.Length - cabeceras), new List<SqliteParameter>(), false);
    }

    // RPC: ALL_HEADERS, the procedure (only sp_executesql, id 10), option flags, then parameters:
    // @stmt, @params and the values.
    static byte[] Rpc(byte[] datos)
    {
        var r = new BinaryReader(new MemoryStream(datos), Encoding.Unicode);
        r.BaseStream.Position = r.ReadInt32();
        ushort largo = r.ReadUInt16();
        string procedimiento = largo == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(largo * 2));
        if (!procedimiento.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            return Error("Only sp_executesql is supported, not " + procedimiento, 0xFE);
        r.ReadUInt16();

        var valores = new List<SqliteParameter>();
        try
        {
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string nombre = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                // The status flags are read and dropped, so output parameters never come back,
                // unlike SQL Server, which returns their values after the call.
                r.ReadByte();
                valores.Add(new SqliteParameter(nombre, LeeValor(r) ?? DBNull.Value));
            }
        }
        catch (NotSupportedException ex)
        {
            return Error(ex.Message, 0xFE);
        }
        string sql = (string)valores[0].Value;
        valores.RemoveRange(0, Math.Min(2, valores.Count));
        return Ejecuta(sql, valores, true);
    }

    static object LeeValor(BinaryReader r)
    {
        byte tipo = r.ReadByte();
        switch (tipo)
        {
            case 0x26:
                r.ReadByte();
                switch (r.ReadByte())
                {
                    case 0: return null;
                    case 1: return (long)r.ReadByte();
                    case 2: return (long)r.ReadInt16();
                    case 4: return (long)r.ReadInt32();
                    default: return r.ReadInt64();
                }
            case 0xE7:
            case 0xEF:
                ushort maximo = r.ReadUInt16();
                r.ReadBytes(5);
                if (maximo != 0xFFFF)
                {
                    ushort largo = r.ReadUInt16();
                    return largo == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(largo));
                }
                if (r.ReadUInt64() == ulong.MaxValue)
                    return null;
                var texto = new MemoryStream();
                for (int trozo; (trozo = r.ReadInt32()) != 0; )
                    texto.Write(r.ReadBytes(trozo), 0, trozo);
                return Encoding.Unicode.GetString(texto.ToArray());
            default:
                throw new NotSupportedException("Parameter type 0x" + tipo.ToString("X2") + " is not supported");
        }
    }

    // Runs the statements; each result set goes back with its columns and rows, then the rows
    // affected. A failure answers with an ERROR token alone.
    static byte[] Ejecuta(string sql, List<SqliteParameter> parametros, bool rpc)
    {
        var s = new BinaryWriter(new MemoryStream());
        byte fin = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            // Each request opens its own SQLite connection under one lock, so nothing a session
            // sets, such as open transactions or temporary tables, outlasts its request and no two
            // clients run at once; SQL Server keeps that state per connection and runs sessions
            // concurrently.
            lock (Candado)
            {
                using var cn = new SqliteConnection(cadenaSqlite);
                cn.Open();
                using var cmd = cn.CreateCommand();
                cmd.CommandText = TraduceTSql(sql);
                cmd.Parameters.AddRange(parametros);
                using var lector = cmd.ExecuteReader();
                do
                {
                    if (lector.FieldCount > 0)
                    {
                        var filas = new List<object[]>();
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila);
                        }
                        EscribeResultado(s, lector, filas);
                        s.Write(Done(fin, DoneMas | DoneCuenta, filas.Count, 0xC1));
                    }
                } while (lector.NextResult());
                int afectadas = lector.RecordsAffected;
                if (rpc)
                {
                    if (afectadas >= 0)
                        s.Write(Done(0xFF, DoneMas | DoneCuenta, afectadas));
                    s.Write((byte)0x79);
                    s.Write(0);
                    s.Write(Done(0xFE, 0, 0));
                }
                else
                    s.Write(Done(0xFD, afectadas >= 0 ? DoneCuenta : (ushort)0, Math.Max(afectadas, 0)));
            }
        }
        catch (SqliteException ex)
        {
            // Result sets already built for this request are dropped with the failure, while SQL
            // Server sends them before the error.
            return Error(ex.Message, rpc ? (byte)0xFE : (byte)0xFD);
        }
        return ((MemoryStream)s.BaseStream).ToArray();
    }

    // Each column's type comes from its values: whole numbers as int (bigint past its range),
    // other numbers as float, the rest as nvarchar.
    static void EscribeResultado(BinaryWriter s, SqliteDataReader lector, List<object[]> filas)
    {
        int columnas = lector.FieldCount;
        char[] tipos = new char[columnas];
        // SQL Server sends each column's declared type and length instead; here a column of only
        // NULLs goes out as nvarchar, one holding 5 and 3000000000 as bigint, and every text
        // column declares 8000 bytes.
        for (int c = 0; c < columnas; c++)
        {
            tipos[c] = 'i';
            foreach (object[] fila in filas)
            {
                if (fila[c] is long l)
                    tipos[c] = tipos[c] == 'i' && (l < int.MinValue || l > int.MaxValue) ? 'l' : tipos[c];
                else if (fila[c] is double)
                    tipos[c] = tipos[c] == 't' ? 't' : 'f';
                else if (fila[c] != DBNull.Value)
                    tipos[c] = 't';
            }
            if (filas.TrueForAll(f => f[c] == DBNull.Value))
                tipos[c] = 't';
        }

        s.Write((byte)0x81);
        s.Write((ushort)columnas);
        for (int c = 0; c < columnas; c++)
        {
            s.Write(0u);
            s.Write((ushort)0x0001);
            switch (tipos[c])
            {
                case 'i': s.Write(new byte[] { 0x26, 4 }); break;
                case 'l': s.Write(new byte[] { 0x26, 8 }); break;
                case 'f': s.Write(new byte[] { 0x6D, 8 }); break;
                default: s.Write((byte)0xE7); s.Write((ushort)8000); s.Write(Intercalacion); break;
            }
            s.Write(Texto8(lector.GetName(c)));
        }

        foreach (object[] fila in filas)
        {
            s.Write((byte)0xD1);
            for (int c = 0; c < columnas; c++)
            {
                object valor = fila[c];
                if (tipos[c] == 't')
                {
                    if (valor == DBNull.Value)
                        s.Write((ushort)0xFFFF);
                    else
                    {
                        byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(valor, CultureInfo.InvariantCulture));
                        s.Write((ushort)texto.Length);
                        s.Write(texto);
                    }
                }
                else if (valor == DBNull.Value)
                    s.Write((byte)0);
                else if (tipos[c] == 'i')
                {
                    s.Write((byte)4);
                    s.Write((int)(long)valor);
                }
                else if (tipos[c] == 'l')
                {
                    s.Write((byte)8);
                    s.Write((long)valor);
                }
                else
                {
                    s.Write((byte)8);
                    s.Write(Convert.ToDouble(valor));
                }
            }
        }
    }

    // The client takes a count as rows affected only where the command is not a SELECT (0xC1).
    static byte[] Done(byte token, ushort estado, long filas, ushort comando = 0)
    {
        var s = new BinaryWriter(new MemoryStream());
        s.Write(token);
        s.Write(estado);
        s.Write(comando);
        s.Write(filas);
        return ((MemoryStream)s.BaseStream).ToArray();
    }

    static byte[] Error(string mensaje, byte fin)
    {
        byte[] texto = Encoding.Unicode.GetBytes(mensaje);
        byte[] servidor = Texto8("GARLAVIO");
        var s = new BinaryWriter(new MemoryStream());
        s.Write((byte)0xAA);
        s.Write((ushort)(4 + 1 + 1 + 2 + texto.Length + servidor.Length + 1 + 4));
        s.Write(50000);
        s.Write((byte)1);
        s.Write((byte)16);
        s.Write((ushort)mensaje.Length);
        s.Write(texto);
        s.Write(servidor);
        s.Write((byte)0);
        s.Write(1);
        s.Write(Done(fin, DoneError, 0));
        return ((MemoryStream)s.BaseStream).ToArray();
    }

    // Rewrites, outside string literals, ISNULL( as IFNULL(, CONVERT(varchar, x) as
    // CAST(x AS TEXT), and a + beside a string literal as ||.
    static string TraduceTSql(string sql)
    {
        var partes = new List<string>();
        foreach (Match m in Regex.Matches(sql, @"'(?:[^']|'')*'|[^']+"))
            partes.Add(m.Value);
        for (int i = 0; i < partes.Count; i++)
        {
            if (partes[i].StartsWith("'"))
                continue;
            string parte = Regex.Replace(partes[i], @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            // Only a second argument without parentheses is rewritten, so CONVERT(varchar, ID)
            // becomes CAST(ID AS TEXT) but CONVERT(varchar, LEN(x)) reaches SQLite unchanged.
            parte = Regex.Replace(parte, @"\bCONVERT\s*\(\s*n?varchar\s*(\(\s*\d+\s*\))?\s*,\s*([^()]+?)\s*\)", "CAST($2 AS TEXT)", RegexOptions.IgnoreCase);
            // A + with no literal beside it, as in Nombre + Apellido, stays + and SQLite adds the
            // values as numbers, whereas SQL Server joins two strings.
            if (i + 1 < partes.Count)
                parte = Regex.Replace(parte, @"\+(\s*)$", "||$1");
            if (i > 0)
                parte = Regex.Replace(parte, @"^(\s*)\+", "$1||");
            partes[i] = parte;
        }
        return string.Concat(partes);
    }
}
