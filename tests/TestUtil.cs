/*
 * Test helpers that create unique temp folders and files, point DalvoDexUtils' private path fields
 * at a temp folder, and run code under a culture with unusual separators. UiScript drives modal UI
 * through a chain of one-shot timers, dismissing message boxes and recording their text between
 * scripted steps. StandIn starts a local server once, installs its certificate authority and makes
 * it the default web proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;

using DalvoDex.player.utils;

namespace DalvoDex.Tests
{
    /// <summary>
    /// テスト用の一時フォルダと、起動フォルダ(DalvoDexUtilsのexecPath/playerPath)の差し替え
    /// </summary>
    public static class TestUtil
    {
        public static string newDir()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "dalvodex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>プログラムの起動フォルダとユーザフォルダを一時フォルダにする</summary>
        public static string useStartupDir()
        {
            string dir = newDir();
            // Reflection writes the non-public static fields, so later calls into DalvoDexUtils in
            // this process see the temp folder until the fields are set again.
            typeof(DalvoDexUtils).GetField("execPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dir);
            typeof(DalvoDexUtils).GetField("playerPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dir);
            return dir;
        }

        /// <summary>小数点がカンマ、時刻の区切りがピリオドのカルチャで実行する</summary>
        public static void inCommaCulture(Action action)
        {
            CultureInfo saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Cloning gives a writable copy; 1234.5 then formats as "1 234,5" and 12:30 as
            // "12.30", which exposes code that depends on the current culture.
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSeparator = " ";
            culture.DateTimeFormat.TimeSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                action();
            }
            finally
            {
                // Restoring in finally keeps a failing action from leaving later tests on this
                // thread in the altered culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        public static string write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            // UTF8Encoding(false) writes no byte order mark.
            File.WriteAllText(path, text, new System.Text.UTF8Encoding(false));
            return path;
        }
    }

    /// <summary>
    /// モーダルのダイアログを操作する: 手順を1つずつタイマーで実行し、出てきたメッセージボックスは閉じて文言を記録する。
    /// 手順がモーダルを開いても続くよう、毎回新しいタイマーを先に仕掛けてから実行する。
    /// </summary>
    public class UiScript
    {
        public List<string> messages = new List<string>();
        private Queue<Action> steps = new Queue<Action>();
        private int idleTicks = 0;
        /// <summary>
        /// Only the newest script acts; ticks from timers that an older instance scheduled return
        /// early.
        /// </summary>
        private static UiScript current;

        public UiScript(params Action[] actions)
        {
            foreach (Action a in actions) steps.Enqueue(a);
            current = this;
            schedule();
        }

        private void schedule()
        {
            // Each timer fires once and is disposed. The next tick is scheduled before acting,
            // because a step or click may open a modal dialog whose nested message loop keeps
            // running timers while the call blocks.
            Timer timer = new Timer();
            timer.Interval = 150;
            timer.Tick += delegate
            {
                timer.Stop();
                timer.Dispose();
                if (current != this) return;
                foreach (Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    // Text comes from a private msgbox_text field when present, otherwise from the
                    // title. The first button found is clicked; with none, the form is closed.
                    if (form.GetType().FullName.Contains("MessageBox"))
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        messages.Add(text != null ? (string)text.GetValue(form) : form.Text);
                        schedule();
                        foreach (Control c in form.Controls)
                        {
                            if (c is Button) { ((Button)c).PerformClick(); return; }
                        }
                        form.Close();
                        return;
                    }
                }
                if (steps.Count == 0)
                {
                    // After the last step, polling goes on for 60 more ticks, about 9 seconds, to
                    // catch late message boxes.
                    if (idleTicks++ < 60) schedule();
                    return;
                }
                Action step = steps.Dequeue();
                schedule();
                step();
            };
            timer.Start();
        }
    }

    /// <summary>
    /// stubs/sites の代役サーバ(ニコニコ・2ch)を起動し、その認証局をMonoに信頼させる
    /// </summary>
    public static class StandIn
    {
        public const int port = 18089;
        private static Process process;

        public static WebProxy start()
        {
            // Later calls only install a fresh proxy.
            if (process == null)
            {
                string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
                string bin = Path.Combine(root, "stubs/sites/bin/Debug/net10.0");
                ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(bin, "StandIns.dll") + "\" --port " + port);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                process = Process.Start(info);
                // .ci/run はこのidのプロセスだけを止める
                File.WriteAllText(Path.Combine(root, "tests/bin/standin.pid"), process.Id.ToString());
                // The empty handler plus BeginOutputReadLine drains redirected output so the child
                // is not blocked by a full pipe.
                process.OutputDataReceived += delegate { };
                AppDomain.CurrentDomain.ProcessExit += delegate { try { process.Kill(); } catch { } };
                // Waits up to 100 × 100 ms, then continues even if the port never opened.
                for (int i = 0; i < 100 && !listening(); i++) System.Threading.Thread.Sleep(100);
                // 待ち受けている代役サーバの認証局を信頼させる
                string ca = Path.Combine(TestUtil.newDir(), "ca.crt");
                WebClient client = new WebClient();
                // A null proxy makes this download connect directly.
                client.Proxy = null;
                client.DownloadFile("http://127.0.0.1:" + port + "/ca.crt", ca);
                Process sync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user " + ca) { UseShellExecute = false });
                sync.WaitForExit();
                process.BeginOutputReadLine();
            }
            WebProxy proxy = new WebProxy("http://127.0.0.1:" + port);
            WebRequest.DefaultWebProxy = proxy;
            return proxy;
        }

        private static bool listening()
        {
            try
            {
                // A refused connection throws SocketException and counts as not listening.
                using (TcpClient client = new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
