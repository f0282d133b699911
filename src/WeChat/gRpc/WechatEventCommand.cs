/*
 * Plain settable data holder for one event: numeric and string identifiers, a type and value, a
 * string-to-string map, detail text and a time, with no checks or defaults.
 */
using System;
using System.Collections.Generic;

namespace Tellalio.App.WeChat.gRpc
{
    public class WechatEventCommand
    {
        public long Id { get; set; }

        public string AppId { get; set; }

        public string OpenId { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Left null unless a caller assigns a dictionary.
        /// </summary>
        public Dictionary<string, string> More { get; set; }

        public string Detail { get; set; }

        public DateTime ExecutingAt { get; set; }
    }
}
