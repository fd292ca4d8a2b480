/*
 * Describes one channel entry with its kind and a nested thread record. The subclasses differ only
 * in the channelType their constructors set, plus radikoId on the radio variant.
 */
using System;

namespace DalvoDex.overlay.NicoLiveAPI
{
	/// <summary>
	/// チャンネル情報
	/// </summary>
	[Serializable]
	public class NicoChannelListInfo
	{
		public NicoChannelType channelType { get; internal set; }
		/// <summary>
		/// チャンネルID
		/// </summary>
		public int channelId { get; set; }
		/// <summary>
		/// チャンネル番号
		/// </summary>
		public int no { get; set; }
		/// <summary>
		/// チャンネル名
		/// </summary>
		public string channelName { get; set; }
		/// <summary>
		/// 番組ID
		/// </summary>
		public string videoId { get; set; }
		/// <summary>
		/// スレッド情報
		/// </summary>
		public NicoChannelListThreadInfo threadInfo { get; internal set; }

		public NicoChannelListInfo()
		{
			threadInfo = new NicoChannelListThreadInfo();
			channelType = NicoChannelType.tv;
		}

		/// <summary>
		/// Copies the fields and deep-copies threadInfo, but it always creates the base class.
		/// Cloning a radio entry therefore keeps channelType radio but drops radikoId.
		/// </summary>
		public NicoChannelListInfo clone(){
			return new NicoChannelListInfo()
			{
				channelId = this.channelId,
				channelName= this.channelName,
				channelType = this.channelType,
				no = this.no,
				videoId = this.videoId,
				threadInfo = this.threadInfo.clone()
			};
		}
	}

	[Serializable]
	public class NicoChannelListThreadInfo
	{
		/// <summary>
		/// スレッドID
		/// </summary>
		public string threadId { get; set; }
		/// <summary>
		/// 最終コメントNo
		/// </summary>
		public string lastRes { get; set; }
		public string force { get; set; }

		/// <summary>
		/// All three values are strings, so copying the references gives an independent record.
		/// </summary>
		public NicoChannelListThreadInfo clone(){
			return new NicoChannelListThreadInfo(){
				force = this.force,
				lastRes = this.lastRes,
				threadId = this.threadId
			};
		}
	}
	[Serializable]
	public class NicoRadioChannelListInfo : NicoChannelListInfo
	{
		public string radikoId { get; set; }

		/// <summary>
		/// base() first sets tv and a new threadInfo; the body then replaces only the type.
		/// </summary>
		public NicoRadioChannelListInfo()
			: base()
		{
			this.channelType = NicoChannelType.radio;
		}
	}

	[Serializable]
	public class NicoBsChannelListInfo : NicoChannelListInfo
	{
		public NicoBsChannelListInfo()
			: base()
		{
			this.channelType = NicoChannelType.bs;
		}
	}


}
