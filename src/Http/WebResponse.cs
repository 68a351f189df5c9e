/*
 * Carries a status flag, a message and an optional data payload that the controllers serialize to
 * JSON. Success and Error set the flag and the message.
 */
using System.Collections.Generic;

namespace Socket测试工具.Http
{
    public class WebResponse
    {
        public string message { get; set; }
       
        public bool status { get; set; }
        public object data { get; set; }

        /// <summary>
        /// This overload returns nothing. Through it, doorsignal sends codes such as 2 or 3 with
        /// status true.
        /// </summary>
        public void Success(object data, string msg = "")
        {
            this.data = data;
            this.message = msg;
            this.status = true;
        }

        public WebResponse Success(string msg = "")
        {
            this.message = msg;
            this.status = true;
            return this;
        }
        public WebResponse Error(string msg = "")
        {
            this.message = msg;
            this.status = false;
            return this;
        }


    }
    public class TargetStation
    {
       
        public string type { get; set; }
        public List<string> codeList { get; set; }
        public string barcodeType { get; set; }
    }
}
