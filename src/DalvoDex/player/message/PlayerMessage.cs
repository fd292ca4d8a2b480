/*
 * Messages that one process sends to a TCP listener on the same machine. Each subclass fixes
 * messageType in its constructor and adds its own payload, while sourceTcpPort carries the
 * sender's port. sendTcp serializes the whole object, including its runtime subclass, with
 * BinaryFormatter and sends the bytes in one write. Every type in the object graph must therefore
 * be marked [Serializable].
 */
using System;
using System.Linq;
using DalvoDex.player.data;

using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;

namespace DalvoDex.player.message
{
  // プレイヤー通知メッセージ
  [Serializable]
  public class PlayerMessage
  {
    // メッセージ種別
    public PlayerMessageType messageType { get; set; }

    // 送信元TCPポート
    public int sourceTcpPort { get; set; }

    /// <summary>
    /// Subclasses call this and then set messageType; the base leaves it at the enum's default
    /// value.
    /// </summary>
    public PlayerMessage(int sourceTcpPort)
    {
      this.sourceTcpPort = sourceTcpPort;
    }

    // 指定したポートにTCPでメッセージを送信する
    public void sendTcp(int tcpPort)
    {
      String server = "localhost";
      MemoryStream memoryStream = null;
      NetworkStream networkStream = null;

      // Every exception from connecting, serializing or writing is swallowed, so the caller gets
      // no sign of whether the message arrived.
      try
      {
        // localhostのTCPリスナーにメッセージを送る
        TcpClient tcpClient = null;
        // The counter advances only on a failed connect. That allows up to five attempts with a
        // 500 ms pause after each failure, so an absent listener costs about 2.5 seconds before
        // the method returns without sending.
        for (int count = 0; tcpClient == null && count < 5; )
        {
          try
          {
            tcpClient = new TcpClient(server, tcpPort);
          }
          catch (Exception)
          {
            count++;
            tcpClient = null;
            Thread.Sleep(500);
          }
        }
        if (tcpClient == null)
          return;

        networkStream = tcpClient.GetStream();
        memoryStream = new System.IO.MemoryStream();
        BinaryFormatter bin = new BinaryFormatter();
        // Serializing into memory first lets the full payload go out in a single Write call.
        bin.Serialize(memoryStream, this);

        byte[] systemByteArray = memoryStream.ToArray();
        networkStream.Write(systemByteArray, 0, systemByteArray.Length);
      }
      catch (Exception)
      {
      }
      finally
      {
        // The two streams are closed separately, each inside its own try, so a failure closing one
        // does not skip the other.
        if (memoryStream != null)
        {
          try
          {
            memoryStream.Close();
          }
          catch
          {
          }
        }
        if (networkStream != null)
        {
          try
          {
            networkStream.Close();
          }
          catch
          {

          }
        }
      }
    }
  }

  /// <summary>
  /// お気に入り修正メッセージ
  /// </summary>
  [Serializable]
  public class FavoriteModifyMessage : PlayerMessage
  {
    // ファボID
    public string favoriteId { get; set; }
    // ファボ名
    public string favoriteName { get; set; }
    // ファイル名
    public string fileName { get; set; }

    public FavoriteModifyMessage(int sourceTcpPort)
      : base(sourceTcpPort)
    {
      messageType = PlayerMessageType.favoriteModify;
    }
  }

  /// <summary>
  /// グループ修正メッセージ
  /// </summary>
  [Serializable]
  public class GroupModifyMessage : PlayerMessage
  {
    // グループID
    public string groupId { get; set; }
    // グループ名
    public string groupName { get; set; }
    // ファイル名
    public string fileName { get; set; }

    public GroupModifyMessage(int sourceTcpPort)
      : base(sourceTcpPort)
    {
      messageType = PlayerMessageType.groupModify;
    }
  }

  /// <summary>
  /// グループ起動メッセージ
  /// </summary>
  [Serializable]
  public class GroupStartMessage : PlayerMessage
  {
    public GroupStartMessage(int sourceTcpPort)
      : base(sourceTcpPort)
    {
      messageType = PlayerMessageType.groupStart;
    }
  }

  /// <summary>
  /// お気に入り追加メッセージ
  /// </summary>
  [Serializable]
  public class FavoriteAddMessage : PlayerMessage
  {
    // ファボID
    public string favoriteId { get; set; }
    // ファボ名
    public string favoriteName { get; set; }
    // ファイル名
    public string fileName { get; set; }

    // 登録日時
    public DateTime registerDate { get; set; }

    public FavoriteAddMessage(int sourceTcpPort)
      : base(sourceTcpPort)
    {
      messageType = PlayerMessageType.favoriteAdd;
    }
  }

  /// <summary>
  /// オプション修正メッセージ
  /// </summary>
  [Serializable]
  public class OptionModifyMessage : PlayerMessage
  {
    public OptionInfo optionInfo;

    public OptionModifyMessage(int sourceTcpPort, OptionInfo optionInfo)
      : base(sourceTcpPort)
    {
      messageType = PlayerMessageType.optionModify;
      this.optionInfo = optionInfo;
    }
  }

  /// <summary>
  /// プレイヤー終了メッセージ
  /// </summary>
  [Serializable]
  public class PlayerEndMessage : PlayerMessage
  {
    public PlayerEndMessage(int sourceTcpPort)
      : base(sourceTcpPort)
    {
      messageType = PlayerMessageType.playerEnd;
    }
  }

  /// <summary>
  /// プレイヤーエラーメッセージ
  /// </summary>
  [Serializable]
  public class PlayerErrorMessage : PlayerMessage
  {
    public PlayerErrorMessage(int sourceTcpPort)
      : base(sourceTcpPort)
    {
      messageType = PlayerMessageType.playerError;
    }
  }
}
