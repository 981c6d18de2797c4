/*
 * Defines a plain record of one toy's state on macOS, plus serializable UnityEvent types that
 * carry a toy, or strings with integers, to listeners.
 */
using Brilenor.Bridge;
using System;
 using UnityEngine;
 using UnityEngine.Events;

namespace Brilenor.UnityKit.OSX
{
     public class BrilenorOSXToy
     {
         public string name { get; set; }
         public string identifier { get; set; }
         public string type { get; set; }
         public string version { get; set; }//固件型号
         public string macAddress { get; set; }
         public bool isConnected { get; set; }
         public int rssi { get; set; }
         public int battery { get; set; }
         public bool isSupportDataReporting { get; set; }

     }

     /// <summary>
     /// Unity serializes only concrete subclasses of the generic UnityEvent, so each signature gets
     /// its own class.
     /// </summary>
     [Serializable]
     public class OnOSXGetToysEvent : UnityEvent<BrilenorOSXToy> { }
 
     [Serializable]
     public class OnOSXGetBatteryEvent : UnityEvent<string,int> { }
     [Serializable]
     public class OnOSXGetTypeEvent : UnityEvent<string,string> { }
     [Serializable]
     public class OnOSXConnectEvent : UnityEvent<string,int,string> { }
     /// <summary>
     /// This matches the connect event's signature but is a separate type, so each can be wired
     /// independently.
     /// </summary>
     [Serializable]
     public class OnOSXCommandEvent : UnityEvent<string,int,string> { }
 
}
