/*
 * Receives player messages, queues them and hands each one to the matching UI callback. doStart
 * launches two threads. runTcp accepts one connection per message, reads until the sender closes,
 * deserializes a PlayerMessage through MessageBinder and appends it to messageList. run drains
 * that list every 200 ms and dispatches each message via form.Invoke. add lets in-process code
 * enqueue messages the same way, with additions and removals done under a lock on messageList.
 * doEnd sets terminateFlag, stops the listener to unblock the accept call, and pumps UI events
 * until both threads exit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using DalvoDex.player.message;

namespace DalvoDex.player.core
{
	public class PlayerMessageWorker
	{
		public Form form { get; set; }
		public List<PlayerMessage> messageList { get; private set; }

		/// <summary>
		/// Holds messages whose handler threw; those messages are still removed from the queue.
		/// </summary>
		private List<PlayerMessage> errorMessageList;

		/// <summary>
		/// Both thread loops poll this flag, and doEnd sets it.
		/// </summary>
		private bool terminateFlag;
		internal Thread workerThread;
		internal Thread tcpThread;

		public int tcpPort { get; set; }

		public PlayerMessageWorker(Form form, int tcpPort)
		{
			this.form = form;

			this.tcpPort = tcpPort;

			// A callback left null makes runMessage skip that message type; onPlayerError is not
			// assigned here and keeps its field default of null.
			this.onFavoriteAdd = null;
			this.onGroupModify = null;
			this.onGroupStart = null;
			this.onFavoriteModify = null;
			this.onOptionModify = null;
			this.onPlayerEnd = null;
			this.messageList = new List<PlayerMessage>();
			this.errorMessageList = new List<PlayerMessage>();

			this.tcpListener = null;
		}


		protected const int timeOutInterval = 5000;

		public delegate void FavoriteAddDelegate(FavoriteAddMessage message);
		public delegate void GroupModifyDelegate(GroupModifyMessage message);
		public delegate void GroupStartDelegate(GroupStartMessage message);
		public delegate void FavoriteModifyDelegate(FavoriteModifyMessage message);
		public delegate void OptionModifyDelegate(OptionModifyMessage message);
		public delegate void PlayerEndDelegate(PlayerEndMessage message);
		public delegate void PlayerErrorDelegate(PlayerErrorMessage message);

		public FavoriteAddDelegate onFavoriteAdd;
		public GroupModifyDelegate onGroupModify;
		public GroupStartDelegate onGroupStart;
		public FavoriteModifyDelegate onFavoriteModify;
		public OptionModifyDelegate onOptionModify;
		public PlayerEndDelegate onPlayerEnd;
		public PlayerErrorDelegate onPlayerError;

		/// <summary>
		/// スレッド開始
		/// </summary>
		public void doStart()
		{
			terminateFlag = false;

			// Fresh threads are created on each call, and doEnd waits on these references.
			this.workerThread = new System.Threading.Thread(this.run);
			this.workerThread.Start();
			this.tcpThread = new System.Threading.Thread(this.runTcp);
			this.tcpThread.Start();
		}


		private const int run_interval = 200;
		private TcpListener tcpListener;


		/// <summary>
		/// メッセージ受信都度動作
		/// </summary>
		public void run()
		{
			while (!terminateFlag)
			{
				try
				{
					// 溜まっているメッセージを処理
					int cnt = this.messageList.Count;
					// Only the count taken at the start of the pass is processed, and messages
					// added meanwhile wait for the next pass. Example: with 2 queued and 1
					// arriving mid-pass, 2 are handled now and the third about 200 ms later.
					while (cnt > 0)
					{
						// 受信スレッドも同じリストに追加するので、取り出しと削除はロックして行う
						PlayerMessage message;
						// The lock covers only the read, so the handler runs outside it and the
						// receive thread is not blocked while a message is dispatched.
						lock (this.messageList)
						{
							message = this.messageList[0];
						}
						try
						{
							// メッセージ取り出しと削除
							runMessage(message);
						}
						catch
						{
							// エラーはエラーリストに格納する
							this.errorMessageList.Add(message);
						}
						finally
						{
							// Only this thread removes items and others append at the end, so
							// index 0 is still the message just handled. Removal happens whether
							// or not the handler succeeded, so a failing message is not retried.
							lock (this.messageList)
							{
								this.messageList.RemoveAt(0);
							}
							cnt--;
						}
					}
					Thread.Sleep(run_interval);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// TCPメッセージ受信
		/// </summary>
		public void runTcp()
		{
			NetworkStream stream = null;
			MemoryStream ms = null;

			// These calls sit outside the try, so a failure here ends the receive thread. The
			// listener binds to whichever address is listed first for localhost.
			string hostname = "localhost";
			IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(hostname);
			IPAddress ipAdd = ipEntry.AddressList[0];
			this.tcpListener = new TcpListener(ipAdd,this.tcpPort);
			this.tcpListener.Start();

			// Data arrives in chunks of up to 10 KB, and larger messages are assembled in the
			// MemoryStream.
			byte[] buff = new byte[1024 * 10];

			while (!terminateFlag)
			{
				try
				{
					stream = null;
					// Blocks until a client connects; doEnd's tcpListener.Stop makes this call
					// throw, the catch absorbs it, and the loop then rechecks terminateFlag.
					TcpClient tcp = this.tcpListener.AcceptTcpClient();
					stream = tcp.GetStream();

					ms = new MemoryStream();

					int resSize = stream.Read(buff, 0, buff.Length);
					// Read returns 0 only once the sender closes its side, so a single message is
					// read from each connection.
					while (resSize != 0)
					{
						ms.Write(buff, 0, resSize);
						resSize = stream.Read(buff, 0, buff.Length);
					}
					ms.Seek(0, SeekOrigin.Begin);

					BinaryFormatter f = new BinaryFormatter();
					// The binder limits which types deserialization may create; a rejected type
					// throws, and the catch below drops the message.
					f.Binder = new MessageBinder();
					PlayerMessage message = (PlayerMessage)f.Deserialize(ms);
					lock (this.messageList)
					{
						this.messageList.Add(message);
					}
				}
				catch (Exception)
				{

				}
				finally
				{
					// Closing in finally releases the connection even when reading or
					// deserialization fails.
					if (stream != null)
					{
						try
						{
							stream.Close();
						}
						catch { }
						finally
						{
							stream = null;
						}
					}
					if (ms != null)
					{
						try
						{
							ms.Close();
						}
						catch { }
						finally
						{
							ms = null;
						}
					}
				}
			}
		}



		/// <summary>
		/// Each case casts with as and runs the callback on the UI thread through form.Invoke,
		/// which blocks the worker until the handler returns. A handler exception comes back
		/// through Invoke to run, which stores the message in errorMessageList. A messageType with
		/// no case is ignored.
		/// </summary>
		private void runMessage(PlayerMessage message)
		{
			switch (message.messageType)
			{
				case PlayerMessageType.favoriteAdd:
					// 視聴お気に入り追加
					if (this.onFavoriteAdd != null)
					{
						FavoriteAddMessage typedMessage = message as FavoriteAddMessage;
						this.form.Invoke(this.onFavoriteAdd, new object[] { typedMessage });
					}
					break;
				case PlayerMessageType.groupModify:
					// グループ変更
					if (this.onGroupModify != null)
					{
						GroupModifyMessage typedMessage = message as GroupModifyMessage;
						this.form.Invoke(this.onGroupModify, new object[] { typedMessage });
					}
					break;
				case PlayerMessageType.groupStart:
					// グループ開始
					if (this.onGroupStart != null)
					{
						GroupStartMessage typedMessage = message as GroupStartMessage;
						this.form.Invoke(this.onGroupStart, new object[] { typedMessage });
					}
					break;
				case PlayerMessageType.favoriteModify:
					// お気に入り変更
					if (this.onFavoriteModify != null)
					{
						FavoriteModifyMessage typedMessage = message as FavoriteModifyMessage;
						this.form.Invoke(this.onFavoriteModify, new object[] { typedMessage });
					}
					break;
				case PlayerMessageType.optionModify:
					// オプション変更
					if (this.onOptionModify != null)
					{
						OptionModifyMessage typedMessage = message as OptionModifyMessage;
						this.form.Invoke(this.onOptionModify, new object[] { typedMessage });
					}
					break;
				case PlayerMessageType.playerEnd:
					// プレイヤー終了
					if (this.onPlayerEnd != null)
					{
						PlayerEndMessage typedMessage = message as PlayerEndMessage;
						this.form.Invoke(this.onPlayerEnd, new object[] { typedMessage });
					}
					break;
				case PlayerMessageType.playerError:
					// プレイヤーエラー
					if (this.onPlayerError != null)
					{
						PlayerErrorMessage typedMessage = message as PlayerErrorMessage;
						this.form.Invoke(this.onPlayerError, new object[] { typedMessage });
					}
					break;
			}
		}





		/// <summary>
		/// スレッド終了
		/// </summary>
		public void doEnd()
		{
			this.terminateFlag = true;

			try
			{
				if (this.tcpListener != null)
				{
					// Stopping the listener breaks the blocking accept, so runTcp can see
					// terminateFlag.
					this.tcpListener.Stop();
				}
			}
			catch { }

			bool terminate1 = false;
			bool terminate2 = false;
			// Spins until both threads report not alive; a thread that was never created counts as
			// finished.
			while (!terminate1 || !terminate2)
			{
				if (this.workerThread != null)
				{
					try
					{
						if (!this.workerThread.IsAlive) terminate1 = true;
					}
					catch
					{
					}
				}
				else
				{
					terminate1 = true;
				}

				if (this.tcpThread != null)
				{
					try
					{
						if (!this.tcpThread.IsAlive) terminate2 = true;
					}
					catch
					{
					}
				}
				else
				{
					terminate2 = true;
				}
				// If doEnd runs on the UI thread, pumping messages here lets a worker blocked
				// inside form.Invoke complete; otherwise it could never exit.
				Application.DoEvents();
			}
		}

		/// <summary>
		/// メッセージの追加
		/// </summary>
		/// <param name="message">メッセージ情報</param>
		public void add(PlayerMessage message)
		{
			// Messages added here are dispatched by run in the same way as received ones, in queue
			// order.
			lock (this.messageList)
			{
				this.messageList.Add(message);
			}
		}

		/// <summary>
		/// 受信データから作る型を、このプログラムの型(メッセージとその中身)と、その値・配列・Listに限る
		/// </summary>
		private class MessageBinder : SerializationBinder
		{
			/// <summary>
			/// Resolves the requested type by its assembly-qualified name and throws
			/// SerializationException for anything that does not resolve or fails isAllowed.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !isAllowed(type))
				{
					throw new SerializationException("受信できない型です。(" + typeName + ")");
				}
				return type;
			}

			private static bool isAllowed(Type type)
			{
				// Arrays are checked by their element type, and generic types only as List<T> with
				// each T allowed. Any other type must come from the assembly that defines
				// PlayerMessage, or be a primitive, string, decimal or DateTime. Example:
				// List<string[]> passes, Dictionary<string,int> fails.
				if (type.IsArray)
				{
					return isAllowed(type.GetElementType());
				}
				if (type.IsGenericType)
				{
					if (type.GetGenericTypeDefinition() != typeof(List<>))
					{
						return false;
					}
					foreach (Type argument in type.GetGenericArguments())
					{
						if (!isAllowed(argument)) return false;
					}
					return true;
				}
				return type.Assembly == typeof(PlayerMessage).Assembly || type.IsPrimitive
					|| type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
			}
		}
	}
}
