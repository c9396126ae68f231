/*
 * Declares enums naming request content types, HTTP methods, return shapes, endpoint names and
 * setting value types; no member has an explicit value, so each enum starts at zero.
 */
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ElbeNo.Shared
{
    public enum ContentType
    {
        application_json,
        application_x_www_form_urlencoded
    }

    public enum RequestMethod
    {
        POST,
        GET
    }
    public enum ReturnObject
    {
        JObject,
        Nothing
    }

    public enum Endpoint
    {
        RegisterDevice,
        UnRegisterDevice,
        NotificationsLoadActiveCount,
        GetSqlStoredSetting,
        NotificationsUpdatePushViewed,
        CreateInstallation,
    }

    public enum SqlStoredSettingObjectType
    {
        STRING,
        INT,
        BOOL,
    }
}
