/*
 * HTTP task that reads the whole OK response as text, parses it as JSON and decides success from
 * its contents. An object under "d" is treated as an error envelope whose ErrorCode and
 * ErrorString are recorded and the call fails; otherwise the virtual DL(JObject) maps the "Result"
 * string to an RPI status. Subclasses can override either virtual to interpret the text or the
 * parsed object differently. The parsed object stays available through GL and ZL.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace A
{
    public class WNI : LNI
    {
        private JObject json;

        private string responseText;

        public WNI(string url, params QNI[] items) : base(url)
        {
            base.parameters.AddRange(items);
        }

        protected virtual bool DL(string text)
        {
            JObject jObject = null;
            bool result = false;
            // DateParseHandling.None keeps date strings as plain strings; if the cast yields null,
            // for example for the text "null", the result stays false.
            this.json = JObjectCast.Cast(JsonConvert.DeserializeObject(text, new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateParseHandling = DateParseHandling.None
            }));
            if (this.json != null)
            {
                // A missing "d", or one that is not an object, falls through to DL(JObject).
                jObject = this.json["d"] as JObject;
                if (jObject != null)
                {
                    this.AW(Convert.ToInt32(jObject["ErrorCode"]));
                    this.EL(jObject["ErrorString"].ToString());
                    result = false;
                }
                else
                {
                    result = this.DL(this.json);
                }
            }
            return result;
        }

        protected override bool DL(HttpWebResponse webResponse)
        {
            bool result = false;
            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
            {
                this.responseText = streamReader.ReadToEnd();
                // The response is closed here after reading; LNI's finally block closes it again.
                webResponse.Close();
                result = this.DL(this.responseText);
            }
            return result;
        }

        protected virtual bool DL(JObject reply)
        {
            // A missing or unlisted Result, such as "Pending", returns true without setting an RPI
            // status.
            string text = reply.Value<string>("Result");
            string text2 = text;
            if (text2 != null)
            {
                // "Failure" and "Unauthorized" both map to RPI.LL, while "OK" and "Successful"
                // both map to RPI.Z.
                if (text2 == "Failure")
                {
                    ((API)this).DL(RPI.LL);
                    return false;
                }
                if (text2 == "OK")
                {
                    ((API)this).DL(RPI.Z);
                    return true;
                }
                if (text2 == "InternalServerError")
                {
                    ((API)this).DL(RPI.DL);
                    return false;
                }
                if (text2 == "Successful")
                {
                    ((API)this).DL(RPI.Z);
                    return true;
                }
                if (text2 == "Unauthorized")
                {
                    ((API)this).DL(RPI.LL);
                    return false;
                }
            }
            return true;
        }

        public override object GL()
        {
            return this.json;
        }

        public JObject ZL()
        {
            return this.json;
        }
    }
}
