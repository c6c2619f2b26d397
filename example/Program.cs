/*
 * Opens the database named by the first argument and builds a form with a map on the left and a
 * globe filling the rest. Each further argument is read as a three-line TLE file and turned into a
 * satellite; satellites that compute are cached, and those whose id the database did not already
 * hold are written to it. Then simulated time is started, and a one-second UI timer prints the
 * time and each cached satellite's current position while Application.Run keeps the form open.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BackgroundControl.DataBase;
using BackgroundControl.DataCache;
using BackgroundControl.LayerMangement;
using BackgroundControl.SatTrack;
using BackgroundControl.SatTrack.Entities;
using BackgroundControl.TimeManagement;
using ESRI.ArcGIS.Controls;

namespace SatTrackExample
{
    /// <summary>
    /// 示例：SatTrackExample 数据库文件 TLE文件...
    /// 显示各卫星，存入数据库，以十五分钟速度向前运行时间，每秒输出各卫星位置，直至窗口关闭。
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Running with no arguments throws IndexOutOfRangeException here, before any window
            // exists.
            DatabaseManager database = new DatabaseManager(args[0]);
            // A failed link ends the program before any control or timer is made.
            if (!database.GetLinkState())
                return;

            Form form = new Form { Text = "SatTrackExample", Width = 800, Height = 400 };
            AxMapControl map = new AxMapControl { Dock = DockStyle.Left, Width = 400 };
            AxGlobeControl globe = new AxGlobeControl { Dock = DockStyle.Fill };
            // WinForms docks later-added controls first, so the map takes its 400 pixels on the
            // left and the globe, added earlier, fills what is left.
            form.Controls.Add(globe);
            form.Controls.Add(map);

            SatelliteManager manager = new SatelliteManager(map, globe, database);
            DataCache cache = new DataCache();
            TimeManager time = new TimeManager(new Timer(), manager, new LayerManager(), cache);
            GlobeDisplayEffect effect = new GlobeDisplayEffect(globe);

            // The stored list is read once, so ids written inside the loop are not in it.
            var stored = database.GetSatelliteList();
            for (int i = 1; i < args.Length; i++)
            {
                string[] tle = File.ReadAllLines(args[i]);
                string id = tle[1].Substring(2, 5).Trim();
                satellite sat = manager.AddSatFromUI(
                    new satInfo(id, tle[0].Trim(), 0, "", DateTime.Now, DateTime.Now, satEnum.Unclassified),
                    new satOrbit(tle[0], tle[1], tle[2]));
                // A null satellite is only reported; it is neither cached nor stored.
                if (sat == null)
                {
                    Console.WriteLine(args[i] + ": 轨道无法计算");
                    continue;
                }
                cache.SatelliteCollection.Add(id, sat);
                if (!stored.ContainsKey(id))
                    manager.AddSatIntoDB(sat);
            }

            time.Start(DateTime.Now, TimeFlowSpeed.FifteenMinutes);
            effect.EnableSun(DateTime.UtcNow);

            Timer print = new Timer { Interval = 1000 };
            // This is a Windows Forms timer, so ticks run on the UI thread and start only once
            // Application.Run pumps messages.
            print.Tick += (sender, e) =>
            {
                Console.WriteLine(time.CurrentTime.ToString("yyyy-MM-dd HH:mm:ss"));
                foreach (satellite sat in cache.SatelliteCollection.Items)
                    Console.WriteLine("  {0} {1} 经度 {2:F3} 纬度 {3:F3} 高度 {4:F1} km", sat.Info.SatID, sat.Info.Name,
                        sat.Track.curPosition[0], sat.Track.curPosition[1], sat.Track.curPosition[2]);
            };
            print.Start();
            Application.Run(form);
        }
    }
}
