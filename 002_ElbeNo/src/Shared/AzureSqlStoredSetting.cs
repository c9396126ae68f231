/*
 * Fetches one server-side setting by key name by posting the key and the expected type to the
 * GetSqlStoredSetting endpoint, then converts the reply text to a bool, an int or a quote-stripped
 * string.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;


namespace ElbeNo.Shared
{
	public class AzureSqlStoredSetting
	{
		public AzureSqlStoredSetting()
		{
            
		}

		public static async Task<object> FindByKeyName(string key, SqlStoredSettingObjectType objectType)
		{
            var serializedObject = ServiceStack.StringExtensions.ToJson(
                new
            {
                keyString = key,
                type = objectType
            });
            Console.Out.WriteLine(serializedObject);
			var jsonResponse = await AzureHttpClient.PostAsync(new HttpPostData() { endpoint = Endpoint.GetSqlStoredSetting, json = serializedObject });
			if (jsonResponse == null)
			{
				Console.Out.WriteLine("Post not successful.");
			}

			// A null reply is only logged, and BOOL and INT then convert it to false and 0. STRING
			// strips the JSON quotes, turning "\"abc\"" into abc.
			switch (objectType) {
				case SqlStoredSettingObjectType.BOOL:
					return Convert.ToBoolean(jsonResponse);
				case SqlStoredSettingObjectType.INT:
					return Convert.ToInt32(jsonResponse);
				case SqlStoredSettingObjectType.STRING:
					return jsonResponse.Trim('"');
				default:
					throw new Exception("jsonResponse unknown object type");
			}
		}
	}
}
