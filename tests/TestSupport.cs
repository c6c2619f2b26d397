/*
 * Gives the tests fixed satellite element sets, builders for orbit and satellite records,
 * reflection access to private fields, and ways to drive Windows Forms message handling. It also
 * makes throwaway fixtures in the temp folder: a SQLite database built from the shipped schema
 * script, and a root folder that it installs in the static constPool.SysytemFileRoot, which stays
 * changed for any later code. Url starts a loopback listener that a background thread serves with
 * one fixed HTTP response.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BackgroundControl.SatTrack.Entities;
using Mono.Data.Sqlite;

namespace BackgroundControl.Tests
{
    /// <summary>Satellites, message boxes, databases and a local HTTP server for the tests.</summary>
    static class TestSupport
    {
        // Element sets without drag (B* = 0), so they stay computable whenever the tests run.
        public static readonly string[] SatA =
        {
            "SAT A",
            "1 90001U 26001A   26340.00000000  .00000000  00000-0  00000-0 0  0000",
            "2 90001  98.7000  10.0000 0010000   0.0000   0.0000 14.30000000    00"
        };
        public static readonly string[] SatB =
        {
            "SAT B",
            "1 90002U 26001B   26340.00000000  .00000000  00000-0  00000-0 0  0000",
            "2 90002  53.0000 200.0000 0001000  90.0000 180.0000 15.05000000    00"
        };

        public static satOrbit Orbit(string[] tle)
        {
            return new satOrbit(tle[0], tle[1], tle[2]);
        }

        public static satInfo Info(string id, string name)
        {
            // Only the id and name vary; because one argument is DateTime.Now, two calls with the
            // same id and name still differ in that value.
            return new satInfo(id, name, 0, "CN", new DateTime(2020, 5, 6, 7, 8, 9), DateTime.Now, satEnum.Weather);
        }

        public static T Field<T>(object owner, string name)
        {
            // Only non-public instance fields declared on the runtime type are found; an unknown
            // name makes GetField return null, and GetValue on it throws.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs the call while a Windows Forms timer closes each message box it opens.</summary>
        public static T CloseBoxes<T>(Func<T> call)
        {
            // A Windows Forms timer ticks through the UI thread's message loop, so it fires inside
            // the modal loop a message box runs; the using block disposes it whether call returns
            // or throws.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    if (Application.OpenForms.Count > 0)
                        Application.OpenForms[0].Close();
                };
                timer.Start();
                return call();
            }
        }

        /// <summary>Processes window messages, and so timer ticks, for a while.</summary>
        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                // DoEvents handles queued messages, which is what lets timer ticks run; a zero or
                // negative duration returns without pumping at all.
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>A new database file made from the shipped schema.</summary>
        public static string NewDatabase()
        {
            // A GUID name keeps each test's file apart, and SQLite creates the missing file on
            // Open. The path can then serve as the Data Source of an OleDbConnection, which
            // requires the file to exist.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                // The whole schema script is sent as one command text, read from beside the test
                // assembly.
                using (SqliteCommand command = new SqliteCommand(File.ReadAllText(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TB_SatInfo.sql")), connection))
                    command.ExecuteNonQuery();
            }
            return path;
        }

        /// <summary>A folder with Config\ and Tle\, made the system root, whose .upd file holds the lines.</summary>
        public static string NewUpdateRoot(params string[] updLines)
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "Config"));
            Directory.CreateDirectory(Path.Combine(root, "Tle"));
            File.WriteAllLines(Path.Combine(root, "Config", "www.celestrak.com - All.upd"), updLines);
            // Set last, after the folders and .upd file exist, so anything reading the root sees
            // them.
            constPool.SysytemFileRoot = root;
            return root;
        }

        /// <summary>The URL of a server on 127.0.0.1 that answers every request with the body, or of a closed port.</summary>
        public static string Url(string body)
        {
            // Port 0 makes the system pick a free port; for a null body the listener is stopped at
            // once, so the returned URL points at a port that refuses connections.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (body == null)
                listener.Stop();
            else
                new Thread(() => Serve(listener, body)) { IsBackground = true }.Start();
            // The server ignores the request path, so this file name only shapes the URL.
            return "http://127.0.0.1:" + port + "/stations.txt";
        }

        /// <summary>
        /// Runs forever on a background thread, which does not keep the process alive once the
        /// tests end.
        /// </summary>
        private static void Serve(TcpListener listener, string body)
        {
            byte[] content = Encoding.ASCII.GetBytes(body);
            while (true)
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    // Skips the request line and headers up to the blank line that ends them.
                    while (reader.ReadLine() != "")
                    {
                    }
                    // ASCII gives one byte per character, so content.Length is the byte count;
                    // Connection: close matches the socket being closed when the client is
                    // disposed.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                }
        }
    }
}
