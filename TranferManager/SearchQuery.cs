/*
 * Sends one search as a form-encoded POST, one page at a time, and turns the XML reply into
 * SearchResult rows. TryLoadData starts the request and Data_Response finishes it. Data_Response
 * raises DataArrived with the page requested, the rows, the total when the reply has one, and any
 * error text. Only one request runs at a time, and the next may start only 1.2 seconds after the
 * last reply.
 */
using System;
using System.Xml;
using TransferLibrary;
using TranferManager.Properties;
using System.Windows.Forms;

namespace TranferManager
{
	public partial class SearchControl
	{
		class SearchQuery
		{
			int lastPageRequested;

			public event EventHandler<DataArrivedEventArgs> DataArrived;

			bool isInProgress;
			DateTime nextQueryTime;

			public string SearchText { get; private set; }
			public string FileType { get; private set; }
			public int MinFileSize { get; private set; }
			public bool NewestFirst { get; private set; }

			public SearchQuery(string searchText, string fileType, int minFileSize, bool newestFirst)
			{
				SearchText = searchText;
				FileType = fileType;
				MinFileSize = minFileSize;
				NewestFirst = newestFirst;
			}

			public bool TryLoadData(int pageFrom)
			{
				// Returns false without sending while a request is running or before the delay
				// after the last reply has passed; callers retry later.
				if (isInProgress)
					return false;
				if (DateTime.Now <= nextQueryTime)
					return false;
				FileTransfer.EnsureLoggedIn();
				HttpPostBodyBuilder.UrlEncoded httpData = new HttpPostBodyBuilder.UrlEncoded();
				httpData.AddParameter("vyraz", SearchText);
				httpData.AddParameter("velikost", MinFileSize.ToString());
				if (NewestFirst)
				{
					httpData.AddParameter("dle_data", "dle_data");
				}
				httpData.AddParameter("typ_sb", FileType);
				httpData.AddParameter("page", pageFrom.ToString());
				HttpMessage.Request req = httpData.PrepareRequestData("POST", false);
				HttpConnection conn = HttpConnection.Create(HttpTransferType.HttpWebRequest);
				conn.CookieContainer = FileTransferManager.Cookies;
				isInProgress = true;
				// Remembered so the reply can say which page it fills.
				lastPageRequested = pageFrom;
				conn.BeginSend(SupportWebServices.MapPath("mulup/list.php"), req, Data_Response, conn);
				return true;
			}

			void Data_Response(IAsyncResult ar)
			{
				try
				{
					HttpConnection conn = (HttpConnection)ar.AsyncState;
					XmlDocument doc;
					using (HttpMessage.Response resp = conn.EndSend(ar))
						doc = FileTransferManager.ReadXmlStream(resp.Stream, (int)resp.ContentLength);
					XmlNodeList nodes = doc.SelectNodes("/new_up/soubor");
					SearchResult[] files = new SearchResult[nodes.Count];
					for (int i = 0; i < nodes.Count; i++)
					{
						XmlNode n = nodes[i];
						files[i] = new SearchResult()
						{
							FileName = n.SelectSingleNode("nazev").InnerText,
							Description = n.SelectSingleNode("popis").InnerText,
							Url = n.SelectSingleNode("hypertext").InnerText,
							Size = long.Parse(n.SelectSingleNode("velikost").InnerText),
						};
					}
					XmlNode zaznNode = doc.SelectSingleNode("/new_up/souboru_celkem");
					// A missing or blank total yields null, which leaves the grid's size
					// unchanged.
					int? zaznamu = zaznNode == null || string.IsNullOrWhiteSpace(zaznNode.InnerText) ?
						null : (int?)int.Parse(zaznNode.InnerText);
					string errText = doc.SelectSingleNode("/new_up/error").TryGet(n => n.InnerText);
					DataArrived.Try(h => h(this, new DataArrivedEventArgs(lastPageRequested, files, zaznamu, errText)));
				}
				catch (Exception e)
				{
					MessageBox.Show(e.ToString());
				}
				finally
				{
					// Cleared whether or not the reply parsed, so a failed request does not block
					// later pages.
					isInProgress = false;
					nextQueryTime = DateTime.Now.AddSeconds(1.2);
				}
			}
		}
	}
}
