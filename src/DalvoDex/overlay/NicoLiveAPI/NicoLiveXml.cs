/*
 * Reads an XML comment log from the given URL or path, ignoring any DTD. It maps every chat
 * element, at any depth and in document order, to a NicoLiveComment.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

namespace DalvoDex.overlay.NicoLiveAPI
{
	public class NicoLiveXml
	{
		/// <summary>
		/// SymClientの接続時間
		/// </summary>
		public DateTime startTime { get; set; }
		/// <summary>
		/// xmlコメントログを指定してロードしNicoLiveCommentのリストを返す
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public List<NicoLiveComment> load(string url)
		{
			WebClient wc = new WebClient();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;
			XDocument xdoc;
			using (XmlReader reader = XmlReader.Create(url, settings))
			{
				xdoc = XDocument.Load(reader);
			}
			List<NicoLiveComment> nicoLiveComments;
			// Unlike the string constructor, this mapping has no fallbacks. A missing thread, no,
			// vpos, date or user_id attribute, or non-numeric text, throws out of load when ToList
			// runs. Only "1" sets the two flags. The comment is the element text as the XML parser
			// decoded it, without htmlUnsanitise.
			nicoLiveComments = (from item in xdoc.Descendants("chat")
								   select new NicoLiveComment()
								   {
									   thread = item.Attribute("thread").Value,
									   no = int.Parse(item.Attribute("no").Value),
									   vpos = int.Parse(item.Attribute("vpos").Value),
									   date = NicoLiveUtils.getUnixDateTime(long.Parse(item.Attribute("date").Value)),
									   mail = item.Attribute("mail") != null ? item.Attribute("mail").Value : null,
									   userId = item.Attribute("user_id").Value,
									   comment = item.Value,
									   anonymity = (item.Attribute("anonymity") != null ? "1".Equals(item.Attribute("anonymity").Value) ? 1 : 0 : 0) != 0,
									   premium = (item.Attribute("premium") != null ? "1".Equals(item.Attribute("premium").Value) ? 1 : 0 : 0) != 0
								   }
									  ).ToList();
			return nicoLiveComments;
		}
	}
}
