/*
 * Starts an external program with its standard output echoed to the console, then tries to return
 * the Process that owns a visible main window. If the started process exits at once, the running
 * process whose main module path equals appPath is taken instead. The main window handle is polled
 * for about a second; if none appears, top-level windows are enumerated to find a visible one
 * owned by that process id. The static mainHandle is shared between GetApplicationProcess and
 * EnumWindowsCallback. The result is null when the file is missing or no running match is found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DalvoDex.player.utils
{
	/// <summary>
	/// プロセス関連
	/// </summary>
	public class ProcessUtils
	{
		/// <summary>
		/// Written by the polling loop and by EnumWindowsCallback, and read after EnumWindows
		/// returns; it is static, so its value carries over from earlier calls.
		/// </summary>
		private static IntPtr mainHandle;

		/// <summary>
		/// コマンドを実行、Processを返す
		/// </summary>
		/// <param name="appPath">実行プログラムのパス</param>
		/// <param name="args">コマンド引数</param>
		public static Process GetApplicationProcess(string appPath, string args){
			Process process = null;
			if(!File.Exists(appPath)){
				return null;
			}
			process = new Process();
			process.StartInfo.FileName = appPath;
			process.StartInfo.Arguments = args;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.Start();
			//dataReceivedイベントハンドラを追加
			process.OutputDataReceived += dataReceived;
			process.BeginOutputReadLine();
			try {
				process.WaitForInputIdle();
			} catch (InvalidOperationException) {
				// すぐに終了したプロセス(起動中のものに引き継いだ)は下で調べる
			}
			//起動完了（ウィンドウ表示完了まで）待つ
			Thread.Sleep(500);
			if(process.HasExited){
				//既に起動中のプロセスを調べる
				Process[] ps = Process.GetProcesses();
				process = null;
				foreach(Process p in ps){
					try{
					    // Reading Modules can throw for processes this one cannot inspect; those
					    // are skipped by the empty catch. DoEvents keeps the UI responsive during
					    // the scan.
					    if (p.Modules != null
							&& p.Modules.Count > 0
						    && p.Modules[0].FileName.Equals(appPath)){
						    process = p;
						    break;
					    }
					}catch (Exception){}
					Application.DoEvents();
				}
			}
			if(process != null){
				//main画面が開かれているか調べる
				if(process.MainWindowHandle == IntPtr.Zero){
					//main画面が開かれていない場合、少し待ってからみる
					for (int i = 1; i <= 10; i++) {
						// A fresh Process object is fetched each round so MainWindowHandle is read
						// again rather than taken from the old object; ten rounds of 100 ms give
						// about one second.
						process = Process.GetProcessById(process.Id);
						mainHandle = process.MainWindowHandle;
						if(process.MainWindowHandle != IntPtr.Zero){
							break;
						}
						Thread.Sleep(100);
					}
					if(process.MainWindowHandle == IntPtr.Zero){
						//mainWindowが存在しないので探しに行く
						WinApiUtils.EnumWindows(new WinApiUtils.EnumWindowsCallback(EnumWindowsCallback), process.Id);
						if(mainHandle != IntPtr.Zero){
							Process[] ps = Process.GetProcesses();
							foreach(Process p in ps){
								try{
								    if (p.MainWindowHandle != IntPtr.Zero
									    && p.MainWindowHandle == mainHandle){
								    	process = p;
								    	break;
								    }
								}catch (Exception){}
								Application.DoEvents();
							}
						}
					}
				}
			}
			return process;
		}

		/// <summary>
		/// Returning 0 stops the enumeration at the first visible window owned by the target
		/// process; returning 1 lets it continue.
		/// </summary>
		public static int EnumWindowsCallback(IntPtr hWnd, int lParam)
		{
			int processId;
			WinApiUtils.GetWindowThreadProcessId(hWnd, out processId);
			if (WinApiUtils.IsWindowVisible(hWnd) != 0 && processId == lParam)
			{
				mainHandle = hWnd;
				return 0;
			}
			return 1;
		}
		
		private static void dataReceived(object sender, DataReceivedEventArgs e){
			string stData = e.Data;
			if(stData != null && stData.Length > 0){
				System.Console.WriteLine(stData);
			}
		}
		
	}
}
