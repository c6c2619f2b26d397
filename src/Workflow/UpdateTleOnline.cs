/*
 * Refreshes local TLE files by downloading element sets from URLs listed in configuration files
 * under constPool.SysytemFileRoot. UpdateTle first reads each list file that exists into a static
 * array, then downloads each non-blank URL of the Celestrak all-satellites list to a temporary
 * file in the Tle folder. WriteTle splits each downloaded file into three-line records and writes
 * each one to its own file named after its first line, after which the temporary file is removed.
 * All state lives in static fields, so every instance shares it.
 */
using System;
using System.IO;
using System.Net;
using BackgroundControl.SatTrack.Entities;
namespace BackgroundControl.Workflow
{
    /// <summary>
    /// TLE在线更新类
    /// </summary>
    public class UpdateTleOnline
    {
        /// <summary>
        /// A list stays null until its file is found, and keeps its last read content if the file
        /// later disappears, since nothing resets it.
        /// </summary>
        private static string[] cellStrakAllTleURL = null;//http://www.celestrak.com/NORAD/elements/status.txt
        private static string[] cellStrakCommonTleURL = null;//http://www.celestrak.com/NORAD/elements/Common.txt
        private static string[] spaceTrackAllTleURL = null;
        private static string[] spaceTrackTleURL = null;
        private static string[] stoffTleURL = null;//http://www.stoff.pl/telemetry.php

        private static string celeStrakAllTlePath;
        private static string celeStrakCommonTlePath;
        private static string spaceTrackAllTlePath;
        private static string spaceTrackTlePath;
        private static string stoffTlePath;

        /// <summary>
        /// Created at the start of each UpdateTle call and disposed at its end.
        /// </summary>
        private static WebClient webClient;

        /// <summary>
        /// 更新Tle
        /// </summary>
        /// <returns>bool，有网址下载失败时为false</returns>
        public bool UpdateTle()
        {
            bool result = true;
            //读取TLE配置文件
            celeStrakAllTlePath = constPool.SysytemFileRoot + "\\Config\\" + "www.celestrak.com - All.upd";
            celeStrakCommonTlePath = constPool.SysytemFileRoot + "\\Config\\" + "www.celestrak.com - Common.upd";
            spaceTrackAllTlePath = constPool.SysytemFileRoot + "\\Config\\" + "www.celestrak.com - Common.upd";
            spaceTrackTlePath = constPool.SysytemFileRoot + "\\Config\\" + "www.celestrak.com - Common.upd";
            stoffTlePath = constPool.SysytemFileRoot + "\\Config\\" + "www.stoff.pl.upd";

            // A missing list file is skipped without error.
            if (File.Exists(celeStrakAllTlePath))
                cellStrakAllTleURL = File.ReadAllLines(celeStrakAllTlePath);
            if (File.Exists(celeStrakCommonTlePath))
                cellStrakCommonTleURL = File.ReadAllLines(celeStrakCommonTlePath);
            if (File.Exists(spaceTrackAllTlePath))
                spaceTrackAllTleURL = File.ReadAllLines(spaceTrackAllTlePath);
            if (File.Exists(spaceTrackTlePath))
                spaceTrackTleURL = File.ReadAllLines(spaceTrackTlePath);
            if (File.Exists(stoffTlePath))
                stoffTleURL = File.ReadAllLines(stoffTlePath);

            //更新TLE
            webClient = new WebClient();
            //fro Celestrak
            if (cellStrakAllTleURL != null)
            {
                int upLength = cellStrakAllTleURL.Length;
                for (int i = 0; i < upLength; i++)
                {
                    string UpdateWeb = cellStrakAllTleURL[i];
                    // Blank lines in the list are ignored.
                    if (UpdateWeb.Trim() == "")
                        continue;
                    // The temporary name comes from the last URL segment without its extension, so
                    // a URL ending in visual.txt downloads to visualTemp.tle in the Tle folder.
                    string TempSavePath = constPool.SysytemFileRoot + "\\Tle\\" + Path.GetFileNameWithoutExtension(UpdateWeb) + "Temp.tle";
                    // A failed URL is skipped and the later ones are still downloaded; the
                    // method then returns false.
                    try
                    {
                        webClient.DownloadFile(UpdateWeb, TempSavePath);
                    }
                    catch (WebException)
                    {
                        result = false;
                        continue;
                    }
                    // The temporary file is deleted only after WriteTle returns true; it returns
                    // true whenever it finishes, so only an exception inside it leaves the file in
                    // place.
                    string[] allRecord = File.ReadAllLines(TempSavePath);
                    if (WriteTle(allRecord))
                        File.Delete(TempSavePath);
                }
            }
            webClient.Dispose();
            return result;
        }

        /// <summary>
        /// 写入轨道根数
        /// </summary>
        /// <param name="allRecord">所有读取的轨道根数</param>
        private bool WriteTle(string[] allRecord)
        {
            int length = allRecord.Length;
            for (int line = 0; line + 2 < length; line += 3)
            {
                string TleName = allRecord[line];
                // A record with an empty name line is skipped but still uses up its three lines.
                if (TleName != "")
                {
                    string fileName = TleName;
                    // Characters not allowed in file names become underscores; names that repeat
                    // or differ only in such characters map to the same file, and the later record
                    // wins because WriteAllLines overwrites it.
                    foreach (char invalid in Path.GetInvalidFileNameChars())
                        fileName = fileName.Replace(invalid, '_');
                    string TleText = constPool.SysytemFileRoot + "\\Tle\\" + fileName + ".tle";
                    string[] aTleRecord = new string[3];
                    aTleRecord[0] = allRecord[line];
                    aTleRecord[1] = allRecord[line + 1];
                    aTleRecord[2] = allRecord[line + 2];
                    File.WriteAllLines(TleText, aTleRecord);
                }
            }
            return true;
        }
    }
}
