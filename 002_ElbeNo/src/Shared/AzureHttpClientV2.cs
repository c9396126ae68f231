/*
 * Wraps an OAuth password-grant token request and bearer-authorized HTTP calls against the REST
 * service address taken from configuration, running synchronous WebRequest calls on a background
 * task. The constructor either takes a ready token or blocks until ResetAccessTokenAsync has
 * posted the fixed form body to "/token" and stored the returned access_token. HttpPostAsync sends
 * the request that a WebAPIPostData describes and returns the reply body as a string. On a first
 * 401 it refreshes the token and resends once. The token lives in one field that every authorized
 * request reads and every refresh overwrites.
 */
using System;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ElbeNo.Shared
{
	class AzureHttpClientV2
	{	
		public AzureHttpClientV2(string access_token = "")
		{
			this.mAPI_URI = REACH_CONFIG.WebAddress.RestServiceUri;
			this.mAPI_ACCESS_KEY_POST_DATA = "grant_type=password&username=na&password=na&client_id=<client-id>&client_secret=<client-secret>";
			if (access_token == "")
			{
				// An empty string means no token was supplied, so the constructor blocks here
				// until the token request finishes; if that request fails, the exception escapes
				// the constructor.
				Task.Run(async () => { await this.ResetAccessTokenAsync(); }).Wait();
			}
			else
			{
				this.mACCESS_TOKEN = access_token;
			}
		}
		private string mAPI_URI { get; set; }

		private string mAPI_ACCESS_KEY_POST_DATA { get; set; }

		private string mACCESS_TOKEN { get; set; }

		private async Task ResetAccessTokenAsync()
		{
			// UseAccessToken is left false, so the token request carries no Authorization header;
			// the endpoint is appended straight to the base address, giving base + "/token".
			string output = await this.HttpPostAsync(new WebAPIPostData
			{
				ContentType = ContentType.application_x_www_form_urlencoded,
				Endpoint = "/token",
				RequestBody = mAPI_ACCESS_KEY_POST_DATA,
				RequestMethod = RequestMethod.POST
			});

			JObject result = JObject.Parse(output);

			// If the reply has no access_token property, SelectToken yields null and the stored
			// token becomes null.
			string accessToken = (string)result.SelectToken("access_token");

			this.mACCESS_TOKEN = accessToken;
		}

		public async Task<string> HttpPostAsync(WebAPIPostData httpPostData)
		{
			try
			{
				// The blocking WebRequest work runs on a pool thread. An exception thrown inside
				// is logged here and again by the outer catch, and it surfaces at the await below
				// as the original exception.
				Task<String> response = Task.Factory.StartNew(() =>
				{
					System.Console.Out.WriteLine("AzureHttpV2: Creating Client");

					WebRequest request = WebRequest.Create(new Uri(this.mAPI_URI + httpPostData.Endpoint));

					// ContentLength counts the UTF-8 bytes of the body.
					byte[] dataStream = Encoding.UTF8.GetBytes(httpPostData.RequestBody);

					request.ContentType = httpPostData.ContentTypeAsString;
					request.Method = httpPostData.RequestMethodAsString;
					request.ContentLength = dataStream.Length;
					if (httpPostData.UseAccessToken)
					{
						request.Headers["Authorization"] = "Bearer " + this.mACCESS_TOKEN;
					}

					if (httpPostData.RequestMethod == RequestMethod.POST)
					{
						System.Console.Out.WriteLine("AzureHttpV2: GetRequestStream.");
						using (Stream requestStream = request.GetRequestStream())
						{
							requestStream.Write(dataStream, 0, dataStream.Length);
						}
					}

					string output = "";

					try
					{
						System.Console.Out.WriteLine("AzureHttpV2: GetResponse");
						HttpWebResponse response;
						try
						{
							response = request.GetResponse() as HttpWebResponse;
						}
						catch (WebException wex) when (wex.Response != null)
						{
							// GetResponse throws on any status but success; the reply goes on to the
							// status check below.
							response = wex.Response as HttpWebResponse;
						}
						using (HttpWebResponse httpResponse = response)
						{

							// Only 200 counts as success; any other status, including other 2xx
							// codes such as 204, takes this branch.
							if (httpResponse.StatusCode != HttpStatusCode.OK)
							{
								System.Console.Out.WriteLine("AzureHttpV2: StatusCodeProblem.  " + httpResponse.StatusCode.ToString() + ". " + httpResponse.StatusDescription + ". ");

								// A 401 gets one retry, whose reply is returned. The token is
								// refreshed, then IsFirstPostAttempt is cleared so that a second 401
								// throws instead of retrying again.
								if (httpPostData.UseAccessToken && httpResponse.StatusCode == HttpStatusCode.Unauthorized && httpPostData.IsFirstPostAttempt)
								{
									Task.Run(async () => { await this.ResetAccessTokenAsync(); }).Wait();
									httpPostData.IsFirstPostAttempt = false;
									// IsFirstPostAttempt stays false on the passed object, so
									// reusing the same WebAPIPostData later never gets another
									// retry.
									return Task.Run(async () => { return await this.HttpPostAsync(httpPostData); }).Result;
								}
								else
								{
									throw new Exception("AzureHttpV2 STATUS CODE NOT 'OK'.");
								}
							}

							using (StreamReader streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
							{
								System.Console.Out.WriteLine("AzureHttpV2: Reading...");
								output = streamReader.ReadToEnd();

								// A blank or whitespace-only body comes back as an empty string.
								if (String.IsNullOrWhiteSpace(output))
								{
									System.Console.Out.WriteLine("AzureHttpV2: (Exit) NULL RESPONSE");
									return "";
								}
								System.Console.Out.WriteLine("AzureHttpV2: Content length: " + output.Length);

								return output;
							}
						}
					}
					catch (Exception ex)
					{
						System.Console.Out.WriteLine("AzureHttpV2: GeneralProblem1.  " + ex.Message + ". ");
						throw ex;
					}
				});


				await response;

				// The task has already completed here, so Result returns without blocking.
				return response.Result;
			}
			catch (Exception ex)
			{
				System.Console.Out.WriteLine("AzureHttpV2: GeneralProblem2.  " + ex.Message + ". ");
				throw ex;
			}
		}
	}
}
