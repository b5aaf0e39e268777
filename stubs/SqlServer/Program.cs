// A stand-in for SQL Server, for EmailSend's queries only: it speaks just enough of the TDS protocol
// (PRELOGIN without encryption, LOGIN7 with any login, SQL batches) on localhost:1433, runs each batch
// on a SQLite database file attached as the schema dbo, and sends back the rows that SQLite returns,
// every column as nvarchar. No error tokens, no RPC, no TLS.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts each connection on its own task, gives it a private in-memory SQLite connection with
    /// the file attached, then loops, joining packets into whole TDS messages until the
    /// end-of-message bit and answering each message with a single packet whose payload PreLogin,
    /// LoginAck or RunBatch builds; a message of any other type gets a reply packet with an empty
    /// payload.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("Listening on localhost:1433, database file " + args[0]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, args[0]));
            }
        }

        static void Serve(TcpClient client, string file)
        {
            using (client)
            using (var db = new SqliteConnection("Data Source=:memory:"))
            {
                db.Open();
                var attach = db.CreateCommand();
                attach.CommandText = "ATTACH DATABASE $file AS dbo";
                attach.Parameters.AddWithValue("$file", file);
                attach.ExecuteNonQuery();
                var stream = client.GetStream();
                byte type;
                byte[] payload;
                while ((payload = ReadMessage(stream, out type)) != null)
                {
                    var answer = new MemoryStream();
                    if (type == 0x12)
                        PreLogin(answer);
                    else if (type == 0x10)
                        LoginAck(answer);
                    else if (type == 0x01)
                    {
                        int headers = BitConverter.ToInt32(payload, 0);
                        RunBatch(answer, db, Encoding.Unicode.GetString(payload, headers, payload.Length - headers));
                    }
                    WritePacket(stream, answer.ToArray());
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header))
                    return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, body))
                    return null;
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        static void WritePacket(Stream stream, byte[] payload)
        {
            int length = payload.Length + 8;
            stream.Write(new byte[] { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
            stream.Write(payload, 0, payload.Length);
        }

        static void PreLogin(MemoryStream answer)
        {
            // VERSION at offset 11, 6 bytes; ENCRYPTION at offset 17, 1 byte: 0x02, not supported.
            answer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
        }

        static void LoginAck(MemoryStream answer)
        {
            const string name = "SqlServerStandIn";
            var w = new BinaryWriter(answer);
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + 2 * name.Length + 4));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, name);
            // Program version 16.0: LINQ to SQL takes a major version of 10 or more as SQL Server 2008 and later.
            w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0, 0);
        }

        static void RunBatch(MemoryStream answer, SqliteConnection db, string sql)
        {
            // SQL Server runs TOP (n) itself, but this stub cuts out the first TOP (n) in the
            // batch and appends LIMIT n to the end of the batch text.
            var top = Regex.Match(sql, @"TOP \((\d+)\)");
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
            var w = new BinaryWriter(answer);
            var command = db.CreateCommand();
            command.CommandText = sql;
            using (var reader = command.ExecuteReader())
            {
                long rows = 0;
                if (reader.FieldCount > 0)
                {
                    w.Write((byte)0x81);
                    w.Write((ushort)reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        w.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        WriteBVarChar(w, reader.GetName(i));
                    }
                    for (; reader.Read(); rows++)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (reader.IsDBNull(i))
                            {
                                w.Write((ushort)0xFFFF);
                                continue;
                            }
                            var value = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                            w.Write((ushort)value.Length);
                            w.Write(value);
                        }
                    }
                }
                Done(w, 0x10, rows);
            }
        }

        static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        static void Done(BinaryWriter w, ushort status, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rows);
        }
    }
}
