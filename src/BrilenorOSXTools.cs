using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using Brilenor.Bridge;

namespace Brilenor.UnityKit.OSX
{
    public class BrilenorOSXTools : MonoBehaviour
    {
        public static BrilenorOSXTools Instance;

        private object lockObj;
        private object patternLock = new object();
        private Dictionary<string, List<string>> listSendCommand = new Dictionary<string, List<string>>();
        private Dictionary<string, bool> reportingModeOpen = new Dictionary<string, bool>();
        private static readonly Queue<UnityAction> _executeQueue = new Queue<UnityAction>();

        enum CallbackType
        {
            iToyConnectSuccessNotification = 1,

            iToyConnectFailNotification,

            iToyConnectBreakNotification,

            iToyCallbackNotificationBattery,

            iToyCallbackNotificationDeviceType,

            iToyCommandCallbackNotificationAtSuccess,

            iToySendCommandErrorNotification,

            iToyCommandCallbackNotificationAtError,

            iToyScanSuccessNotification,

            iToyCommandCallbackCheckDataReporting,

            iToyCommandCallbackGetDataReporting,
        };

        delegate void UnityCallback(int type, string msg);
        // The helper keeps the callback: the delegate must live as long as the process.
        private static UnityCallback callbackFromMac;
        [DllImport("VelraRel", EntryPoint = "setUnityCallback")]
        static extern void setUnityCallback(UnityCallback OnCallbackFromMac);
        [DllImport("VelraRel", EntryPoint = "searchToys")]
        static extern void searchToys();
        [DllImport("VelraRel", EntryPoint = "connectToy")]
        static extern void connectToy(string toyId);
        [DllImport("VelraRel", EntryPoint = "disConnectToy")]
        static extern void disConnectToy(string toyId);
        [DllImport("VelraRel", EntryPoint = "sendCommandWithToyId")]
        static extern void sendCommandWithToyId(string toyId, int type, int value);
        [DllImport("VelraRel", EntryPoint = "sendMultiplyCommandWithToyId")]
        static extern void sendMultiplyCommandWithToyId(string toyId,string commandStr);
        [DllImport("VelraRel", EntryPoint = "stopSearch")]
        static extern void stopSearch();

        private void ExecuteOnMainAction(UnityAction action)
        {
            lock (_executeQueue)
            {
                _executeQueue.Enqueue(action);
            }
        }

        private void OnCallbackFromMac(int type, string msg)
        {
            ExecuteOnMainAction(() =>
            {
                switch ((CallbackType)type)
                {
                    case CallbackType.iToyConnectSuccessNotification:
                        kToyConnectSuccessNotification(msg);
                        break;
                    case CallbackType.iToyConnectFailNotification:
                        kToyConnectFailNotification(msg);
                        break;
                    case CallbackType.iToyConnectBreakNotification:
                        kToyConnectBreakNotification(msg);
                        break;
                    case CallbackType.iToyCallbackNotificationBattery:
                        kToyCallbackNotificationBattery(msg);
                        break;
                    case CallbackType.iToyCallbackNotificationDeviceType:
                        kToyCallbackNotificationDeviceType(msg);
                        break;
                    case CallbackType.iToyCommandCallbackNotificationAtSuccess:
                        kToyCommandCallbackNotificationAtSuccess(msg);
                        break;
                    case CallbackType.iToySendCommandErrorNotification:
                        kToySendCommandErrorNotification(msg);
                        break;
                    case CallbackType.iToyCommandCallbackNotificationAtError:
                        kToyCommandCallbackNotificationAtError(msg);
                        break;
                    case CallbackType.iToyScanSuccessNotification:
                        kToyScanSuccessNotification(msg);
                        break;
                    case CallbackType.iToyCommandCallbackCheckDataReporting:
                        kToyCommandCallbackCheckDataReporting(msg);
                        break;
                    case CallbackType.iToyCommandCallbackGetDataReporting:
                        kToyCommandCallbackGetDataReporting(msg);
                        break;
                }
            });
        }

        private IEnumerator Callback(int type, string msg)
        {
            switch ((CallbackType)type)
            {
                case CallbackType.iToyConnectSuccessNotification:
                    kToyConnectSuccessNotification(msg);

                    break;
                case CallbackType.iToyConnectFailNotification:
                    kToyConnectFailNotification(msg);

                    break;
                case CallbackType.iToyConnectBreakNotification:
                    kToyConnectBreakNotification(msg);

                    break;
                case CallbackType.iToyCallbackNotificationBattery:
                    kToyCallbackNotificationBattery(msg);

                    break;
                case CallbackType.iToyCallbackNotificationDeviceType:
                    kToyCallbackNotificationDeviceType(msg);

                    break;
                case CallbackType.iToyCommandCallbackNotificationAtSuccess:
                    kToyCommandCallbackNotificationAtSuccess(msg);

                    break;
                case CallbackType.iToySendCommandErrorNotification:
                    kToySendCommandErrorNotification(msg);

                    break;
                case CallbackType.iToyCommandCallbackNotificationAtError:
                    kToyCommandCallbackNotificationAtError(msg);

                    break;
                case CallbackType.iToyScanSuccessNotification:
                    kToyScanSuccessNotification(msg);

                    break;
                case CallbackType.iToyCommandCallbackCheckDataReporting:
                    kToyCommandCallbackCheckDataReporting(msg);

                    break;
                case CallbackType.iToyCommandCallbackGetDataReporting:
                    kToyCommandCallbackGetDataReporting(msg);

                    break;
            }
            yield return null;
        }

        static private System.Threading.Mutex lockMutex = new System.Threading.Mutex();


        public static List<BrilenorOSXToy> allToys = new List<BrilenorOSXToy>();
        private static Dictionary<int, BrilenorCommandType> map = new Dictionary<int, BrilenorCommandType>();
        public static OnOSXGetToysEvent onOSXGetToysEvent = new OnOSXGetToysEvent();
        public static OnOSXGetBatteryEvent onOSXGetBatteryEvent = new OnOSXGetBatteryEvent();
        public static OnOSXGetTypeEvent onOSXGetTypeEvent = new OnOSXGetTypeEvent();
        public static OnOSXConnectEvent onOSXConnectEvent = new OnOSXConnectEvent();
        public static OnOSXCommandEvent onOSXCommandEvent = new OnOSXCommandEvent();
        public static OnGetToyDataReportingEnabled onGetToyDataReportingEnabled = new OnGetToyDataReportingEnabled();

        private const int COMMAND_VIBRATE = 101;
        private const int COMMAND_ROTATE = 102;
        private const int COMMAND_ROTATE_CLOCKWISE = 103;
        private const int COMMAND_ROTATE_ANTI_CLOCKWISE = 104;
        private const int COMMAND_ROTATE_CHANGE = 105;
        private const int COMMAND_AIR_IN = 106;
        private const int COMMAND_AIR_OUT = 107;
        private const int COMMAND_AIR_AUTO = 108;
        private const int COMMAND_PRESET = 109;
        private const int COMMAND_VIBRATE1 = 113;
        private const int COMMAND_VIBRATE2 = 114;
        private const int COMMAND_VIBRATE3 = 115;
        private const int COMMAND_VIBRATE_FLASH = 120;
        private const int COMMAND_FLASH = 201;
        private const int COMMAND_LIGHT_OFF = 210;
        private const int COMMAND_LIGHT_ON = 211;
        private const int COMMAND_GET_LIGHT_STATUS = 212;
        private const int COMMAND_ALIGHT_OFF = 220;
        private const int COMMAND_ALIGHT_ON = 221;
        private const int COMMAND_GET_ALIGHT_STATUS = 222;
        private const int COMMAND_GET_BATTERY = 300;
        private const int COMMAND_GET_DEVICE_TYPE = 310;
        private const int COMMAND_START_MOVE = 400;
        private const int COMMAND_STOP_MOVE = 401;
        private const int COMMAND_FLEXER_VIBRATE = 402;
        private const int COMMAND_FLEXER_FINGER = 403;
        private const int COMMAND_THRUST = 404;
        private const int COMMAND_SOLACE = 405;
        private const int COMMAND_ALL = 406;
        //get or set data reporting
        private const int COMMAND_CHECKDR = 500;
        private const int COMMAND_SETDR = 501;
        private const int COMMAND_SETSHAKE = 502;
        private const int COMMAND_DEPTH = 503;
        private static bool isOperate = false;
        private static List<string> operateLog = new List<string>();


        private static Dictionary<string, List<BrilenorCommandType>> BrilenorSupportCommands = new Dictionary<string, List<BrilenorCommandType>>();

        private static Dictionary<string, string> wordToType = new Dictionary<string, string>();
        private static Dictionary<string, Coroutine> sendCoroutine = new Dictionary<string, Coroutine>();
        private static Dictionary<string, Coroutine> patternCoroutine = new Dictionary<string, Coroutine>();

        public class OnGetToyDataReportingEnabled : UnityEvent<string> { }

        public class OnToyDataReportingEvent : UnityEvent<string, BrilenorDataReportingEventType, int, int> { }

        private static Dictionary<string, OnToyDataReportingEvent> dataReporting = new Dictionary<string, OnToyDataReportingEvent>();

        /// <summary>
        /// Unity Awake 
        /// </summary>
        public static void SceneAwake()
        {
                    map.Add(COMMAND_VIBRATE, BrilenorCommandType.VIBTATE);
                    map.Add(COMMAND_VIBRATE1, BrilenorCommandType.VIBTATE);
                    map.Add(COMMAND_VIBRATE2, BrilenorCommandType.VIBTATE);
                    map.Add(COMMAND_VIBRATE3, BrilenorCommandType.VIBTATE);
                    map.Add(COMMAND_FLEXER_VIBRATE, BrilenorCommandType.VIBTATE);
                    map.Add(COMMAND_ROTATE, BrilenorCommandType.ROTATE);
                    map.Add(COMMAND_AIR_AUTO, BrilenorCommandType.PUMP);
                    map.Add(COMMAND_THRUST, BrilenorCommandType.THRUSTRING);
                    map.Add(COMMAND_FLEXER_FINGER, BrilenorCommandType.FINGERING);
            
                    map.Add(COMMAND_GET_BATTERY, BrilenorCommandType.GET_BATTERY);
                    map.Add(COMMAND_GET_DEVICE_TYPE, BrilenorCommandType.GET_DEVICETYPE);
            if (Instance == null)
            {
                init();
            }
        }

        // Use this for initialization
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;

            }
            lockObj = new System.Object();

#if UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
            if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                callbackFromMac = OnCallbackFromMac;
                setUnityCallback(callbackFromMac);
            BrilenorSupportCommands.Add("Other", new List<BrilenorCommandType>() { BrilenorCommandType.VIBTATE, BrilenorCommandType.VIBTATE1, BrilenorCommandType.VIBTATE2, BrilenorCommandType.ROTATE, BrilenorCommandType.PUMP, BrilenorCommandType.THRUSTRING, BrilenorCommandType.FINGERING});
            }
#endif
            GetSupport();
        }
        /// <param name="type">bottype</param>
        public List<BrilenorCommandType> GetSupportCommandsByType(string type)
        {
            if (type != null)
            {
                if (BrilenorSupportCommands.ContainsKey(type.ToLower()))
                {
                    return BrilenorSupportCommands[type.ToLower()];
                }
            }
            return null;
        }

        private void GetSupport()
        {
            string jsonText = getSupportText();
            if (jsonText != "")
            {
                SupportClasses config = BrilenorJsonUtils.ToObject<SupportClasses>(jsonText);
                List<ToySupport> toySupports = BrilenorJsonUtils.ToObject<List<ToySupport>>(config.info);
                for (int i = 0; i < toySupports.Count; i++)
                {
                    ToySupport toySupport = toySupports[i];
                    List<BrilenorCommandType> commands = new List<BrilenorCommandType>();
                    if (toySupport.func.f)
                    {
                        commands.Add(BrilenorCommandType.FINGERING);
                    }
                    if (toySupport.func.v)
                    {
                        commands.Add(BrilenorCommandType.VIBTATE);
                    }
                    if (toySupport.func.p)
                    {
                        commands.Add(BrilenorCommandType.PUMP);
                    }
                    if (toySupport.func.v1)
                    {
                        commands.Add(BrilenorCommandType.VIBTATE1);
                    }
                    if (toySupport.func.v2)
                    {
                        commands.Add(BrilenorCommandType.VIBTATE2);
                    }
                    if (toySupport.func.v3)
                    {
                        commands.Add(BrilenorCommandType.VIBTATE3);
                    }
                    if (toySupport.func.r)
                    {
                        commands.Add(BrilenorCommandType.ROTATE);
                    }
                    if (toySupport.func.t)
                    {
                        commands.Add(BrilenorCommandType.THRUSTRING);
                    }
                    if (toySupport.func.d)
                    {
                        commands.Add(BrilenorCommandType.DEPTH);
                    }
                    if (!BrilenorSupportCommands.ContainsKey(toySupport.type.ToLower()))
                    {
                        BrilenorSupportCommands.Add(toySupport.type.ToLower(), commands);
                    }
                    foreach (string item in toySupport.symbol)
                    {
                        if (!BrilenorSupportCommands.ContainsKey(item.ToLower()))
                        {
                            BrilenorSupportCommands.Add(item.ToLower(), commands);
                            wordToType.Add(item.ToLower(), toySupport.type.ToLower());
                        }
                    }
                    if (toySupport.supportMultiply != null && toySupport.supportMultiply.Count > 0)
                    {
                        if (!supportMultiplyDic.ContainsKey(toySupport.type.ToLower()))
                        {
                            supportMultiplyDic.Add(toySupport.type.ToLower(), toySupport.supportMultiply[0]);
                        }
                    }
                    if (toySupport.motors != null && toySupport.motors.Count > 0)
                    {
                        SupportMotors support = new SupportMotors();
                        support.motorsCommand = new List<BrilenorCommandType>();
                        foreach (List<string> li in toySupport.motors)
                        {
                            if (li.Count > 0)
                            {
                                string letter = li[li.Count - 1];
                                if (letter == "v")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.VIBTATE);
                                }
                                else if (letter == "v1")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.VIBTATE1);
                                }
                                else if (letter == "v2")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.VIBTATE2);
                                }
                                else if (letter == "v3")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.VIBTATE3);
                                }
                                else if (letter == "p")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.PUMP);
                                }
                                else if (letter == "r")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.ROTATE);
                                }
                                else if (letter == "f")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.FINGERING);
                                }
                                else if (letter == "d")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.DEPTH);
                                }
                                else if (letter == "t")
                                {
                                    support.motorsCommand.Add(BrilenorCommandType.THRUSTRING);
                                }
                            }
                        }
                        if (!supportMotorsDic.ContainsKey(toySupport.type.ToLower()))
                        {
                            supportMotorsDic.Add(toySupport.type.ToLower(), support);
                        }

                    }
                }
            }
        }
        private string getSupportText()
        {
            string path = Path.Combine(Application.streamingAssetsPath, "BrilenorToySupportConfig.json");
            StreamReader reader = new StreamReader(path);
            string jsonText = reader.ReadToEnd();
            reader.Close();
            return jsonText;
        }
        private Dictionary<string, SupportMotors> supportMotorsDic = new Dictionary<string, SupportMotors>();
        private Dictionary<string, SupportMultiply> supportMultiplyDic = new Dictionary<string, SupportMultiply>();
        private class SupportClasses
        {
            public string info { get; set; }

        }
        private class ToySupport
        {
            public List<string> symbol { get; set; }
            public string type { get; set; }
            public List<SupportMultiply> supportMultiply;
            public SupportCommand func { get; set; }
            public List<List<string>> motors;

        }
        private class SupportCommand
        {
            public bool r { get; set; }
            public bool p { get; set; }
            public bool v { get; set; }
            public bool v1 { get; set; }
            public bool v2 { get; set; }
            public bool v3 { get; set; }
            public bool t { get; set; }
            public bool f { get; set; }
            public bool s { get; set; }
            public bool d { get; set; }
        }
        private class SupportMotors
        {
            public List<BrilenorCommandType> motorsCommand;
        }
        private class SupportMultiply
        {
            public string order;
            public int minv;
            public int maxv;
        }

        public static BrilenorOSXTools GetInstance()
        {
            if (Instance == null)
            {
                init();
            }
            return Instance;
        }
        private static void init()
        {
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                GameObject go = new GameObject("ZalsarenOSXTools");
                Instance = go.AddComponent<BrilenorOSXTools>();
                GameObject.DontDestroyOnLoad(go.gameObject);
            }
#if UNITY_EDITOR_WIN
            if (Instance)
            {
                Instance.gameObject.SetActive(true);

            }
#endif
        }

        // Use this for initialization
        void Start()
        {


        }
        /// <summary>
        /// 搜索
        /// </summary>
        public void SearchToys()
        {
            searchToys();       
        }
        /// <summary>
        /// 停止搜索
        /// </summary>
        public void StopSearch()
        {
            stopSearch();
        }
        /// <summary>
        /// 连接
        /// </summary>
        public void ConnectToys(List<string> toyIds)
        {
            foreach (string id in toyIds)
            {
                connectToy(id);
            }
        }
        public void DisConnectToys(List<string> toyIds)
        {
            foreach (string id in toyIds)
            {
                disConnectToy(id);
            }
        }
        private string getType(string id)
        {
            BrilenorOSXToy toy = allToys.Find(t => t.identifier == id);
            if(toy != null && toy.type != null)
            {
                return toy.type;
            }
            return "Other";
        }
        private void sendCommand(string toyId,int commandType,int value)
        {
            string type = getType(toyId);
            List<BrilenorCommandType> list;

            if (BrilenorSupportCommands.ContainsKey(type.ToLower()))
            {
                list = BrilenorSupportCommands[type.ToLower()];
            }
            else
            {
                list = new List<BrilenorCommandType>() { BrilenorCommandType.VIBTATE, BrilenorCommandType.ROTATE, BrilenorCommandType.PUMP, BrilenorCommandType.THRUSTRING, BrilenorCommandType.FINGERING };
            }

            try
            {
                if (commandType == COMMAND_VIBRATE)
                {
                    if (type.ToLower().Contains("flexer"))
                    {
                        sendCommandWithToyId(toyId, COMMAND_FLEXER_VIBRATE, value);
                    }
                    else if (type.ToLower().Contains("xmachine"))
                    {
                        sendCommandWithToyId(toyId, COMMAND_THRUST, value);
                    }
                    else
                    {
                        if (list.Contains(BrilenorCommandType.VIBTATE1))
                        {
                            sendCommandWithToyId(toyId, COMMAND_VIBRATE1, value);
                        }
                        if (list.Contains(BrilenorCommandType.VIBTATE2))
                        {
                            sendCommandWithToyId(toyId, COMMAND_VIBRATE2, value);
                        }
                        if (list.Contains(BrilenorCommandType.VIBTATE3))
                        {
                            sendCommandWithToyId(toyId, COMMAND_VIBRATE3, value);
                        }
                        if (list.Contains(BrilenorCommandType.VIBTATE))
                        {
                            sendCommandWithToyId(toyId, COMMAND_VIBRATE, value);
                        }
                    }

                }
                else
                {
                    sendCommandWithToyId(toyId, commandType, value);
                }
            }
            catch (Exception)
            {
                Debug.LogWarning("send failed");
            }

            
        } 
        private void SendFunctionEnd(string toyId, BrilenorCommand command)
        {
            if(command.type == BrilenorCommandType.VIBTATE)
            {
                sendCommand(toyId, COMMAND_VIBRATE, command.value);
            }
            if (command.type == BrilenorCommandType.VIBTATE1)
            {
                sendCommand(toyId, COMMAND_VIBRATE1, command.value);
            }
            if (command.type == BrilenorCommandType.VIBTATE2)
            {
                sendCommand(toyId, COMMAND_VIBRATE2, command.value);
            }
            if (command.type == BrilenorCommandType.VIBTATE3)
            {
                sendCommand(toyId, COMMAND_VIBRATE3, command.value);
            }
            if (command.type == BrilenorCommandType.ROTATE)
            {
                sendCommand(toyId, COMMAND_ROTATE, command.value);
            }
            if (command.type == BrilenorCommandType.PUMP)
            {
                sendCommand(toyId, COMMAND_AIR_AUTO, command.value);
            }
            if (command.type == BrilenorCommandType.THRUSTRING)
            {
                sendCommand(toyId, COMMAND_THRUST, command.value);
            }
            if (command.type == BrilenorCommandType.FINGERING)
            {
                sendCommand(toyId, COMMAND_FLEXER_FINGER, command.value);
            }
            if (command.type == BrilenorCommandType.DEPTH)
            {
                sendCommand(toyId, COMMAND_DEPTH, command.value);
            }
        }
        private void Stop(string toyId)
        {
            bool isSupportMultiply = isSupportMultiplyCommand(toyId);
            string type = getType(toyId);

            if (BrilenorSupportCommands.ContainsKey(type.ToLower()))
            {
                List<BrilenorCommandType> list = BrilenorSupportCommands[type.ToLower()];
				if(isSupportMultiply)
				{
					List<BrilenorCommand> commands = new List<BrilenorCommand>();
					for(int i=0;i<list.Count;i++)
					{
						BrilenorCommand command = new BrilenorCommand();
						command.type = list[i];
						command.value = 0;
						commands.Add(command);
					}
					WriteMultiplyCommand(toyId,commands);
				}
				else
				{
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i] == BrilenorCommandType.VIBTATE)
						{
							sendCommand(toyId, COMMAND_VIBRATE, 0);
						}
						else if (list[i] == BrilenorCommandType.VIBTATE1)
						{
							sendCommand(toyId, COMMAND_VIBRATE1, 0);
						}
						else if (list[i] == BrilenorCommandType.VIBTATE2)
						{
							sendCommand(toyId, COMMAND_VIBRATE2, 0);
						}
						else if (list[i] == BrilenorCommandType.VIBTATE3)
						{
							sendCommand(toyId, COMMAND_VIBRATE3, 0);
						}
						else if (list[i] == BrilenorCommandType.ROTATE)
						{
							sendCommand(toyId, COMMAND_ROTATE, 0);
						}
						else if (list[i] == BrilenorCommandType.PUMP)
						{
							sendCommand(toyId, COMMAND_AIR_AUTO, 0);
						}
						else if (list[i] == BrilenorCommandType.THRUSTRING)
						{
							sendCommand(toyId, COMMAND_THRUST, 0);
						}
						else if (list[i] == BrilenorCommandType.FINGERING)
						{
							sendCommand(toyId, COMMAND_FLEXER_FINGER, 0);
						}
						else if (list[i] == BrilenorCommandType.DEPTH)
						{
							sendCommand(toyId, COMMAND_DEPTH, 0);
						}
					}
				}

            }
            else
            {
                sendCommand(toyId, COMMAND_VIBRATE, 0);
                sendCommand(toyId, COMMAND_ROTATE, 0);
                sendCommand(toyId, COMMAND_AIR_AUTO, 0);
                sendCommand(toyId, COMMAND_THRUST, 0);
                sendCommand(toyId, COMMAND_FLEXER_FINGER, 0);
            }

            
        }
        public void StopAll(List<string> toyIds)
        {
            if (toyIds.Count == 0)
            {
                return;
            }
            foreach (string id in toyIds)
            {
                if (IsConnected(id))
                {
                    //stop existing method
                    if (sendCoroutine.ContainsKey(id) && sendCoroutine[id] != null)
                    {
                        StopCoroutine(sendCoroutine[id]);
                    }
                    if (patternCoroutine.ContainsKey(id) && patternCoroutine[id] != null)
                    {
                        StopCoroutine(patternCoroutine[id]);
                    }
                    Stop(id);
                }
                else
                {
                    if (sendCoroutine.ContainsKey(id) && sendCoroutine[id] != null)
                    {
                        StopCoroutine(sendCoroutine[id]);
                    }
                    if (patternCoroutine.ContainsKey(id) && patternCoroutine[id] != null)
                    {
                        StopCoroutine(patternCoroutine[id]);
                    }
                }
            }
        }
        public void SendFunctionWithoutValue(string toyId,BrilenorCommandType type)
        {
            if (type == BrilenorCommandType.GET_DEVICETYPE)
            {
                sendCommand(toyId, COMMAND_GET_DEVICE_TYPE, 0);
            }
            if (type == BrilenorCommandType.GET_BATTERY)
            {
                sendCommand(toyId, COMMAND_GET_BATTERY, 0);
            }
            if(type == BrilenorCommandType.CHECK_DATAREPORTING)
            {
                sendCommand(toyId, COMMAND_CHECKDR, 0);
            }
        }

        public bool IsConnected(string toyId)
        {
            BrilenorOSXToy toy = allToys.Find(t => t.identifier == toyId);
            if(toy != null)
            {
                if (toy.isConnected)
                {
                    return true;   
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        public void SendFunctions(List<string> toyIds, List<BrilenorCommand> commands, float timeSec,float loopRunningSec = 0,float loopPauseSec = 0)
        {
            StopAll(toyIds);
            foreach (string toyId in toyIds)
            {
                if (IsConnected(toyId))
                {
                    string type = getType(toyId);
                    List<BrilenorCommand> temp = new List<BrilenorCommand>(commands);
                    if (BrilenorSupportCommands.ContainsKey(type.ToLower()))
                    {
                        for(int i = temp.Count - 1; i >= 0; i--)
                        {
                            if (!BrilenorSupportCommands[type.ToLower()].Contains(temp[i].type))
                            {
                                temp.RemoveAt(i);
                            }
                        }
                    }
                    if (sendCoroutine.ContainsKey(toyId))
                    {
                        sendCoroutine[toyId] = StartCoroutine(SendFunctionsIEnumerator(toyId, temp, timeSec, loopRunningSec, loopPauseSec));
                    }
                    else
                    {
                        sendCoroutine.Add(toyId, StartCoroutine(SendFunctionsIEnumerator(toyId, temp, timeSec, loopRunningSec, loopPauseSec)));
                    }
                }
                else
                {
                    onOSXCommandEvent.Invoke(toyId,-1, "the toy is not connected.");
                }
            }
        }
        public void SendPreset(List<string> toyIds, int mode, float timeSec)
        {
            StopAll(toyIds);
            foreach (string toyId in toyIds)
            {
                if (IsConnected(toyId))
                {
                    List<BrilenorCommandType> typeList;
                    string type = getType(toyId);
                    if (BrilenorSupportCommands.ContainsKey(type.ToLower()))
                    {
                        typeList = BrilenorSupportCommands[type.ToLower()];
                    }
                    else
                    {
                        typeList = BrilenorSupportCommands["Other"];
                    }
                    int[][] valueList = new int[][] { new int[] { 8, 10, 12, 20, 14, 20, 14, 20, 20, 0 }, new int[] { 8, 10, 12, 14, 20, 20, 0 }, new int[] { 20, 0 }, new int[] { 8, 10, 12, 14, 16, 20, 16, 14, 12, 10, 8 } };
                    if (listSendCommand.ContainsKey(toyId))
                    {
                        listSendCommand[toyId].Clear();
                    }
                    else
                    {
                        listSendCommand.Add(toyId, new List<string>());

                    }
                    bool isKnownType = BrilenorSupportCommands.TryGetValue(type.ToLower(), out List<BrilenorCommandType> supportedCommands);
                    if (sendCoroutine.ContainsKey(toyId))
                    {
                        sendCoroutine[toyId] = StartCoroutine(SendPatternIEnumerator(toyId, typeList, valueList[mode - 1], 500, timeSec));

                    }
                    else
                    {
                        sendCoroutine.Add(toyId, StartCoroutine(SendPatternIEnumerator(toyId, typeList, valueList[mode - 1], 500, timeSec)));
                    }
                    if (patternCoroutine.ContainsKey(toyId))
                    {
                        patternCoroutine[toyId] = StartCoroutine(PatternIEnumerator(toyId, isKnownType && supportedCommands.Contains(BrilenorCommandType.VIBTATE1) && supportedCommands.Contains(BrilenorCommandType.VIBTATE2)));

                    }
                    else
                    {
                        patternCoroutine.Add(toyId, StartCoroutine(PatternIEnumerator(toyId, isKnownType && supportedCommands.Contains(BrilenorCommandType.VIBTATE1) && supportedCommands.Contains(BrilenorCommandType.VIBTATE2))));
                    }
                }
            }
        }
        public void SendPattern(List<string> toyIds, List<BrilenorCommandType> typeList, List<int> strengthValues, float timeSec,int intervalsMs = 150)
        {
            StopAll(toyIds);
            isOperate = true;
            operateLog.Clear();
            if(intervalsMs < 100)
            {
                intervalsMs = 100;
            }
            foreach (string toyId in toyIds)
            {
                if (IsConnected(toyId))
                {
                    string type = getType(toyId);
                    List<BrilenorCommandType> temp = new List<BrilenorCommandType>(typeList);
                    List<BrilenorCommandType> list;
                    if (temp.Count != 0)
                    {
                        if (BrilenorSupportCommands.ContainsKey(type.ToLower()))
                        {
                            for (int i = temp.Count - 1; i >= 0; i--)
                            {
                                if (!BrilenorSupportCommands[type.ToLower()].Contains(temp[i]))
                                {
                                    temp.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            temp = BrilenorSupportCommands["Other"];
                        }
                    }
                    else
                    {
                        temp = BrilenorSupportCommands["Other"];
                    }

                    if (listSendCommand.ContainsKey(toyId))
                    {
                        listSendCommand[toyId].Clear();
                    }
                    else
                    {
                        listSendCommand.Add(toyId, new List<string>());

                    }
                    list = GetSupportCommandsByType(type) ?? new List<BrilenorCommandType>();
                    if (sendCoroutine.ContainsKey(toyId))
                    {
                        sendCoroutine[toyId] = StartCoroutine(SendPatternIEnumerator(toyId, temp, strengthValues.ToArray(),  intervalsMs, timeSec));

                    }
                    else
                    {
                        sendCoroutine.Add(toyId, StartCoroutine(SendPatternIEnumerator(toyId, temp, strengthValues.ToArray(),  intervalsMs, timeSec)));
                    }
                    if (patternCoroutine.ContainsKey(toyId))
                    {
                        patternCoroutine[toyId] = StartCoroutine(PatternIEnumerator(toyId, list.Contains(BrilenorCommandType.VIBTATE1) && list.Contains(BrilenorCommandType.VIBTATE2)));

                    }
                    else
                    {
                        patternCoroutine.Add(toyId, StartCoroutine(PatternIEnumerator(toyId,list.Contains(BrilenorCommandType.VIBTATE1) && list.Contains(BrilenorCommandType.VIBTATE2))));
                    }
                }
            }

        }

        IEnumerator PatternIEnumerator(string toyId,bool isDoubleVibrate)
        {
            float startTime = Time.realtimeSinceStartup;
            float time = isDoubleVibrate ? 0.21f : 0.11f;
            while (true)
            {
                while (Time.realtimeSinceStartup - startTime < time)
                {
                    yield return null;
                }
                startTime = Time.realtimeSinceStartup;
                OperatePatternCommand(PatternOperate.Operate, toyId);
            }
        }
        IEnumerator SendFunctionIEnumerator(string toyId, BrilenorCommand command,float timeSec, float loopRunning, float loopPause)
        {
            int times = (int)Mathf.Ceil(timeSec / (loopRunning + loopPause));
            for (int i = 0;i < times;i++)
            {
                float balanceTime = timeSec - i * (loopRunning + loopPause);
                if(balanceTime <= loopRunning)
                {
                    //balance time end
                    loopRunning = balanceTime;
                    SendFunctionEnd(toyId, command);
                    yield return new WaitForSeconds(loopRunning);
                    Stop(toyId);
                    break;
                }
                else
                {
                    SendFunctionEnd(toyId, command);
                    yield return new WaitForSeconds(loopRunning);
                    Stop(toyId);
                    yield return new WaitForSeconds(loopPause);
                }
            }
            yield return new WaitForSeconds(1);
        }
        IEnumerator SendFunctionsIEnumerator(string toyId, List<BrilenorCommand> commands, float timeSec, float loopRunning, float loopPause)
        {
            bool isSupportMultiply = isSupportMultiplyCommand(toyId);
            if (timeSec == 0)
            {
                timeSec = int.MaxValue;
            }
            float endTime = Time.realtimeSinceStartup + timeSec;
            if (timeSec == int.MaxValue)
            {
                if (loopRunning == 0)
                {
                    if (isSupportMultiply)
                    {
                        WriteMultiplyCommand(toyId,commands);
                    }
                    else
                    {
                        foreach(BrilenorCommand command in commands)
                        {
                            if (command.type == BrilenorCommandType.VIBTATE)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE, command.value);
                            }
                            else if (command.type == BrilenorCommandType.VIBTATE1)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE1, command.value);
                            }
                            else if (command.type == BrilenorCommandType.VIBTATE2)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE2, command.value);
                            }
                            else if (command.type == BrilenorCommandType.VIBTATE3)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE3, command.value);
                            }
                            else if (command.type == BrilenorCommandType.ROTATE)
                            {
                                sendCommand(toyId, COMMAND_ROTATE, command.value);
                            }
                            else if (command.type == BrilenorCommandType.PUMP)
                            {
                                sendCommand(toyId, COMMAND_AIR_AUTO, command.value);
                            }
                            else if (command.type == BrilenorCommandType.THRUSTRING)
                            {
                                sendCommand(toyId, COMMAND_THRUST, command.value);
                            }
                            else if (command.type == BrilenorCommandType.FINGERING)
                            {
                                sendCommand(toyId, COMMAND_FLEXER_FINGER, command.value);
                            }
							else if (command.type == BrilenorCommandType.DEPTH)
							{
								sendCommand(toyId, COMMAND_DEPTH, command.value);
							}
                        }
                    }

                }
                else
                {
                    while(Time.realtimeSinceStartup < endTime)
                    {
                        float now = Time.realtimeSinceStartup;
                        if (isSupportMultiply)
                        {
                            WriteMultiplyCommand(toyId, commands);
                        }
                        else
                        {
                            foreach (BrilenorCommand command in commands)
                            {
                                if (command.type == BrilenorCommandType.VIBTATE)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE, command.value);
                                }
                                else if (command.type == BrilenorCommandType.VIBTATE1)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE1, command.value);
                                }
                                else if (command.type == BrilenorCommandType.VIBTATE2)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE2, command.value);
                                }
                                else if (command.type == BrilenorCommandType.VIBTATE3)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE3, command.value);
                                }
                                else if (command.type == BrilenorCommandType.ROTATE)
                                {
                                    sendCommand(toyId, COMMAND_ROTATE, command.value);
                                }
                                else if (command.type == BrilenorCommandType.PUMP)
                                {
                                    sendCommand(toyId, COMMAND_AIR_AUTO, command.value);
                                }
                                else if (command.type == BrilenorCommandType.THRUSTRING)
                                {
                                    sendCommand(toyId, COMMAND_THRUST, command.value);
                                }
                                else if (command.type == BrilenorCommandType.FINGERING)
                                {
                                    sendCommand(toyId, COMMAND_FLEXER_FINGER, command.value);
                                }
								else if (command.type == BrilenorCommandType.DEPTH)
								{
									sendCommand(toyId, COMMAND_DEPTH, command.value);
								}
                            }

                        }
                        while (Time.realtimeSinceStartup - now < loopRunning && Time.realtimeSinceStartup < endTime)
                        {
                            yield return null;
                        }
                        Stop(toyId);
                        now = Time.realtimeSinceStartup;
                        while (Time.realtimeSinceStartup - now < loopPause && Time.realtimeSinceStartup < endTime)
                        {
                            yield return null;
                        }
                    }
                }
                yield return null;
            }
            else
            {
                if (loopRunning == 0)
                {
                    if (isSupportMultiply)
                    {
                        WriteMultiplyCommand(toyId, commands);
                    }
                    else
                    {
                        foreach (BrilenorCommand command in commands)
                        {
                            if (command.type == BrilenorCommandType.VIBTATE)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE, command.value);
                            }
                            else if (command.type == BrilenorCommandType.VIBTATE1)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE1, command.value);
                            }
                            else if (command.type == BrilenorCommandType.VIBTATE2)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE2, command.value);
                            }
                            else if (command.type == BrilenorCommandType.VIBTATE3)
                            {
                                sendCommand(toyId, COMMAND_VIBRATE3, command.value);
                            }
                            else if (command.type == BrilenorCommandType.ROTATE)
                            {
                                sendCommand(toyId, COMMAND_ROTATE, command.value);
                            }
                            else if (command.type == BrilenorCommandType.PUMP)
                            {
                                sendCommand(toyId, COMMAND_AIR_AUTO, command.value);
                            }
                            else if (command.type == BrilenorCommandType.THRUSTRING)
                            {
                                sendCommand(toyId, COMMAND_THRUST, command.value);
                            }
                            else if (command.type == BrilenorCommandType.FINGERING)
                            {
                                sendCommand(toyId, COMMAND_FLEXER_FINGER, command.value);
                            }
							else if (command.type == BrilenorCommandType.DEPTH)
							{
								sendCommand(toyId, COMMAND_DEPTH, command.value);
							}
                        }
                    }

                    while (Time.realtimeSinceStartup < endTime)
                    {
                        yield return null;
                    }
                }
                else
                {
                    while (Time.realtimeSinceStartup < endTime)
                    {
                        float now = Time.realtimeSinceStartup;
                        if (isSupportMultiply)
                        {
                            WriteMultiplyCommand(toyId, commands);
                        }
                        else
                        {
                            foreach (BrilenorCommand command in commands)
                            {
                                if (command.type == BrilenorCommandType.VIBTATE)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE, command.value);
                                }
                                else if (command.type == BrilenorCommandType.VIBTATE1)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE1, command.value);
                                }
                                else if (command.type == BrilenorCommandType.VIBTATE2)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE2, command.value);
                                }
                                else if (command.type == BrilenorCommandType.VIBTATE3)
                                {
                                    sendCommand(toyId, COMMAND_VIBRATE3, command.value);
                                }
                                else if (command.type == BrilenorCommandType.ROTATE)
                                {
                                    sendCommand(toyId, COMMAND_ROTATE, command.value);
                                }
                                else if (command.type == BrilenorCommandType.PUMP)
                                {
                                    sendCommand(toyId, COMMAND_AIR_AUTO, command.value);
                                }
                                else if (command.type == BrilenorCommandType.THRUSTRING)
                                {
                                    sendCommand(toyId, COMMAND_THRUST, command.value);
                                }
                                else if (command.type == BrilenorCommandType.FINGERING)
                                {
                                    sendCommand(toyId, COMMAND_FLEXER_FINGER, command.value);
                                }
								else if (command.type == BrilenorCommandType.DEPTH)
								{
									sendCommand(toyId, COMMAND_DEPTH, command.value);
								}
                            }

                        }
                        while (Time.realtimeSinceStartup - now < loopRunning  && Time.realtimeSinceStartup < endTime)
                        {
                            yield return null;
                        }
                        Stop(toyId);
                       
                        now = Time.realtimeSinceStartup;
                        while (Time.realtimeSinceStartup - now < loopPause && Time.realtimeSinceStartup < endTime)
                        {
                            yield return null;
                        }
                    }
                }
                Stop(toyId);
            }
        }

        IEnumerator SendPatternIEnumerator(string toyId ,List<BrilenorCommandType> typeList, int[] valueList, float timeMs, float timeSec)
        {
            bool isSupportMultiply = isSupportMultiplyCommand(toyId);
            float startTime = 0f;
            float endTime = Time.realtimeSinceStartup + (timeSec == 0 ? int.MaxValue : timeSec );
            int i = 0;
            if (typeList.Contains(BrilenorCommandType.PUMP))
            {
                List<int> needPump = getPumpValue(valueList, timeSec,timeMs);
                sendCommand(toyId, COMMAND_AIR_AUTO, needPump[0]);
                int curPump = 0;
                float pumpTime = Time.realtimeSinceStartup;
                while (Time.realtimeSinceStartup < endTime)
                {
                    if (Time.realtimeSinceStartup - pumpTime >= 6)
                    {
                        if (timeSec != 0)
                        {
                            curPump++;
                        }
                        pumpTime = Time.realtimeSinceStartup;
                        sendCommand(toyId, COMMAND_AIR_AUTO, needPump[curPump]);

                    }
                    startTime = Time.realtimeSinceStartup;
                    if (typeList.Contains(BrilenorCommandType.VIBTATE))
                    {
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE, valueList[i]);
                    }
                    if (typeList.Contains(BrilenorCommandType.VIBTATE1))
                    {
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE1, valueList[i]);
                    }
                    if (typeList.Contains(BrilenorCommandType.VIBTATE2))
                    {
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE2, valueList[i]);
                    }
                    if (typeList.Contains(BrilenorCommandType.VIBTATE3))
                    {
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE3, valueList[i]);
                    }
                    if (typeList.Contains(BrilenorCommandType.ROTATE))
                    {
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_ROTATE, valueList[i]);
                    }
                    if (typeList.Contains(BrilenorCommandType.THRUSTRING))
                    {
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_THRUST, valueList[i]);
                    }
                    if (typeList.Contains(BrilenorCommandType.FINGERING))
                    {
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_FLEXER_FINGER, valueList[i]);
                    }
                    if (typeList.Contains(BrilenorCommandType.DEPTH))
                    {
                        int value = valueList[i];
                        if(value>0 && value < 8)
                        {
                            value = 1;
                        }else if(value > 7 && value < 15)
                        {
                            value = 2;
                        }else if(value > 14 && value < 21)
                        {
                            value = 3;
                        }else
                        {
                            value = 0;
                        }
                        OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_DEPTH, value);
                    }
                    i++;
                    if (i > valueList.Length - 1)
                    {
                        i = 0;
                    }
                    while (Time.realtimeSinceStartup - startTime < timeMs / 1000 && Time.realtimeSinceStartup < endTime)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                while (Time.realtimeSinceStartup < endTime)
                {
                    startTime = Time.realtimeSinceStartup;
                    if (isSupportMultiply)
                    {
						List<BrilenorCommand> commands = new List<BrilenorCommand>();
						for(int k = 0;k < typeList.Count;k++)
						{
							BrilenorCommand command = new BrilenorCommand();
							command.type = typeList[k];
							if(typeList[k] == BrilenorCommandType.DEPTH)
							{
								int value = valueList[i];
								if (value > 0 && value < 8)
								{
									value = 1;
								}
								else if (value > 7 && value < 15)
								{
									value = 2;
								}
								else if (value > 14 && value < 21)
								{
									value = 3;
								}
								else
								{
									value = 0;
								}
								command.value = value;
							}
							else
							{
								command.value = valueList[i];
							}
							commands.Add(command);
						}
                        WriteMultiplyCommand(toyId, commands);

                    }
                    else
                    {
						
                        if (typeList.Contains(BrilenorCommandType.VIBTATE))
                        {
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE, valueList[i]);
                        }
                        if (typeList.Contains(BrilenorCommandType.VIBTATE1))
                        {
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE1, valueList[i]);
                        }
                        if (typeList.Contains(BrilenorCommandType.VIBTATE2))
                        {
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE2, valueList[i]);
                        }
                        if (typeList.Contains(BrilenorCommandType.VIBTATE3))
                        {
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_VIBRATE3, valueList[i]);
                        }
                        if (typeList.Contains(BrilenorCommandType.ROTATE))
                        {
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_ROTATE, valueList[i]);
                        }
                        if (typeList.Contains(BrilenorCommandType.THRUSTRING))
                        {
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_THRUST, valueList[i]);
                        }
                        if (typeList.Contains(BrilenorCommandType.FINGERING))
                        {
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_FLEXER_FINGER, valueList[i]);
                        }
                        if (typeList.Contains(BrilenorCommandType.DEPTH))
                        {
                            int value = valueList[i];
                            if (value > 0 && value < 8)
                            {
                                value = 1;
                            }
                            else if (value > 7 && value < 15)
                            {
                                value = 2;
                            }
                            else if (value > 14 && value < 21)
                            {
                                value = 3;
                            }
                            else
                            {
                                value = 0;
                            }
                            OperatePatternCommand(PatternOperate.Add, toyId, COMMAND_DEPTH, value);
                        }
                    }
                    i++;
                    if (i > valueList.Length - 1)
                    {
                        i = 0;
                    }
                    while (Time.realtimeSinceStartup - startTime < timeMs / 1000)
                    {
                        yield return null;
                    }
                }  
            }
            if (patternCoroutine.ContainsKey(toyId) && patternCoroutine[toyId] != null)
            {
                StopCoroutine(patternCoroutine[toyId]);
            }
            OperatePatternCommand(PatternOperate.End, toyId);
            yield return new WaitForSeconds(0.4f);
            isOperate = false;
            if (operateLog.Count > 0)
            {
                string log = "";
                for (int k = 0; k < operateLog.Count; k++)
                {
                    log = log + operateLog[k] + ";";
                }
                operateLog.Clear();
                onOSXCommandEvent.Invoke(toyId, 0, log);
            }
        }

        enum PatternOperate
        {
            Add,
            Operate,
            End
        };

        private void OperatePatternCommand(PatternOperate operateType,string toyId,int commandType = 0,int value = 0)
        {
            lock (patternLock)
            {
                if (operateType == PatternOperate.End)
                {
                    if (listSendCommand.ContainsKey(toyId))
                    {
                        listSendCommand[toyId].Clear();
                    }
                    Stop(toyId);
                }
                else if (operateType == PatternOperate.Operate)
                {
                    if (listSendCommand.ContainsKey(toyId) && listSendCommand[toyId].Count > 0)
                    {
                        string command = listSendCommand[toyId][0];
                        string[] cs = command.Split(',');
                        if (cs.Length == 2)
                        {
                            try
                            {
                                int commandTypeTmp = Convert.ToInt16(cs[0]);
                                int valueTmp = Convert.ToInt16(cs[1]);
                                listSendCommand[toyId].RemoveAt(0);
                                sendCommand(toyId, commandTypeTmp, valueTmp);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                else if (operateType == PatternOperate.Add)
                {

                    string command = commandType + "," + value;
                    if (!listSendCommand[toyId].Contains(command))
                    {
                        listSendCommand[toyId].Add(command);
                    }
                }
            }
        }

        private List<int> getPumpValue(int[] values, float sec, float ms)
        {
            List<int> result = new List<int>();
            int groupCount = (int)Mathf.Ceil(sec / 6f);
            if (sec == 0)
            {
                groupCount = 1;
            }
            int perGroup = (int)Mathf.Ceil(6000f / ms);
            int[] levels = new int[groupCount * perGroup];
            for (int i = 0; i < levels.Length; i++)
            {
                int value = values[i % values.Length];
                if (value == 0)
                {
                    levels[i] = 0;
                }
                else if (value < 7)
                {
                    levels[i] = 1;
                }
                else if (value < 14)
                {
                    levels[i] = 2;
                }
                else
                {
                    levels[i] = 3;
                }
            }
            for (int g = 0; g < groupCount; g++)
            {
                int sum = 0;
                for (int k = 0; k < perGroup; k++)
                {
                    sum += levels[g * perGroup + k];
                }
                result.Add(sum / perGroup);
            }
            return result;
        }

        void Update()
        {
            lock (_executeQueue)
            {
                while (_executeQueue.Count > 0)
                {
                    UnityAction action = _executeQueue.Dequeue();
                    if (action != null)
                    {
                        action.Invoke();
                    }
                }
            }
        }

        private void kToyCommandCallbackCheckDataReporting(string toyId)
        {
            BrilenorOSXToy myToy = allToys.Find(t => t.identifier == toyId);
            if(myToy != null)
            {
                myToy.isSupportDataReporting = true;
            }
            if(onGetToyDataReportingEnabled != null)
            {
                onGetToyDataReportingEnabled.Invoke(toyId);
            }
        }

        private void kToyCommandCallbackGetDataReporting(string notifyMsg)
        {
            string[] callbackArr = notifyMsg.Split(',');
            if(callbackArr.Length == 4)
            {
                string toyId = callbackArr[0];
                int mode = Convert.ToInt16(callbackArr[1]);
                int time = Convert.ToInt16(callbackArr[2]);
                if (dataReporting.ContainsKey(toyId))
                {
                    if (mode == 4)
                    {
                        int times = Convert.ToInt16(callbackArr[3].Substring(0, 1));
                        int shakeResult = Convert.ToInt16(callbackArr[3].Substring(1, 1));
                        times = times * 5;
                        dataReporting[toyId].Invoke(toyId, (BrilenorDataReportingEventType)mode, time, times);
                        if (shakeResult == 1)
                        {
                            dataReporting[toyId].Invoke(toyId, BrilenorDataReportingEventType.SHAKE_TIMES, time, 1);
                        }
                    }
                    else
                    {
                        int value = Convert.ToInt16(callbackArr[3]);
                        dataReporting[toyId].Invoke(toyId, (BrilenorDataReportingEventType)mode, time, value);
                    }
                }
            }
        }

        private void kToyCallbackNotificationBattery(string notifyMsg)
        {
            string[] tempArr = notifyMsg.Split(',');
            string toyId = tempArr[0];
            int battery = Convert.ToInt16(tempArr[1]);
            BrilenorOSXToy myToy = allToys.Find(t => t.identifier == toyId);
            if (myToy != null)
            {
                myToy.battery = battery;
            }
            if (onOSXGetBatteryEvent != null)
            {
                onOSXGetBatteryEvent.Invoke(toyId, battery);
            }
        }
        private void kToyCallbackNotificationDeviceType(string notifyMsg)
        {
            string[] tempArr = notifyMsg.Split(',');
            string toyId = tempArr[0];
            string type = tempArr[1];
            string version = tempArr[2];
            string macAddress = tempArr[3];
            int index = allToys.FindIndex(t => t.identifier == toyId);
            if (index != -1)
            {
                allToys[index].type = type;
                allToys[index].version = version;
                allToys[index].macAddress = macAddress;
            }
            if (onOSXGetTypeEvent != null)
            {
                onOSXGetTypeEvent.Invoke(toyId, type);
            }
        }
        private void kToyScanSuccessNotification(string jsonData)
        {
            List<BrilenorOSXToy> osxToys = BrilenorJsonUtils.ToObject<List<BrilenorOSXToy>>(jsonData);
            for (int i = 0; i < osxToys.Count; i++)
            {
                BrilenorOSXToy toy = osxToys[i];
                BrilenorOSXToy myToy = allToys.Find(t => t.identifier == toy.identifier);
                if (myToy == null)
                {
                    allToys.Add(toy);
                    if (toy.isConnected && !toy.isSupportDataReporting)
                    {
                        SendFunctionWithoutValue(toy.identifier, BrilenorCommandType.CHECK_DATAREPORTING);
                    }
                    if (onOSXGetToysEvent != null)
                    {
                        onOSXGetToysEvent.Invoke(toy);
                    }
                }
            }
        }
        private void kToyConnectSuccessNotification(string toyId)
        {
            BrilenorOSXToy toy = allToys.Find(t => t.identifier == toyId);
            if (toy != null)
            {
                if(toy.type== null || toy.type == "")
                {
                    SendFunctionWithoutValue(toyId,BrilenorCommandType.GET_DEVICETYPE);
                }
                toy.isConnected = true;
                if (!toy.isSupportDataReporting)
                {
                    SendFunctionWithoutValue(toyId, BrilenorCommandType.CHECK_DATAREPORTING);
                }
            }
            if (onOSXConnectEvent != null)
            {
                onOSXConnectEvent.Invoke(toyId, 1, "");
            }
        }
        private void kToyConnectFailNotification(string notifyMsg)
        {
            string[] tempArr = notifyMsg.Split(',');
            string toyId = tempArr[0];
            string reason = tempArr[1];
            BrilenorOSXToy toy = allToys.Find(t => t.identifier == toyId);
            if (toy != null)
            {
                toy.isConnected = false;
            }
            ExecuteOnMainAction(() =>
            {
                BrilenorOSXTools.Instance.StopAll(new List<string>() { toyId });
            });

            if (onOSXConnectEvent != null)
            {
                onOSXConnectEvent.Invoke(toyId, 0, reason);
            }
        }
        private void kToyConnectBreakNotification(string notifyMsg)
        {
            string[] tempArr = notifyMsg.Split(',');
            string toyId = tempArr[0];
            string reason = tempArr[1];
            BrilenorOSXToy toy = allToys.Find(t => t.identifier == toyId);
            if (toy != null)
            {
                toy.isConnected = false;
                ExecuteOnMainAction(() =>
                {
                    BrilenorOSXTools.Instance.StopAll(new List<string>() { toyId });
                });
            }

            if (onOSXConnectEvent != null)
            {
                onOSXConnectEvent.Invoke(toyId, -1, reason);
            }
        }

        private void kToySendCommandErrorNotification(string notifyMsg)
        {
            if (onOSXCommandEvent != null)
            {
                if (isOperate && !operateLog.Contains(notifyMsg))
                {
                    operateLog.Add(notifyMsg);
                }
                else if(!isOperate)
                {
                    onOSXCommandEvent.Invoke("", -1, notifyMsg);
                }
            }
        }

        private void kToyCommandCallbackNotificationAtError(string notifyMsg)
        {
            string[] cbArr = notifyMsg.Split(',');
            string toyId = cbArr[0];
            string type = cbArr[1];
            if (onOSXCommandEvent != null)
            {
                try
                {
                    int t = Convert.ToInt32(type);
                    if (map.ContainsKey(t))
                    {
                        if (isOperate && !operateLog.Contains(map[t].ToString()))
                        {
                            operateLog.Add(map[t].ToString());
                        }
                        else if(!isOperate)
                        {
                            onOSXCommandEvent.Invoke(toyId, 0, map[t].ToString());
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        private void kToyCommandCallbackNotificationAtSuccess(string notifyMsg)
        {
            string[] cbArr = notifyMsg.Split(',');
            string toyId = cbArr[0];
            string type = cbArr[1];
            if (onOSXCommandEvent != null)
            {
                try
                {
                    int t = Convert.ToInt32(type);
                    if (map.ContainsKey(t))
                        onOSXCommandEvent.Invoke(toyId, 1, map[t].ToString());
                }
                catch (Exception)
                {

                }
            }
        }
        public void AddDataReportingListener(string id, UnityAction<string, BrilenorDataReportingEventType, int, int> action)
        {
            if (dataReporting.ContainsKey(id))
            {
                dataReporting[id].AddListener(action);
            }
            else
            {
                dataReporting.Add(id, new OnToyDataReportingEvent());
                dataReporting[id].AddListener(action);
            }
        }
        public void RemoveDataReportingListener(string id, UnityAction<string, BrilenorDataReportingEventType, int, int> action)
        {
            if(id != null && dataReporting.ContainsKey(id))
            {
                dataReporting[id].RemoveListener(action);
            }
        }
        public void SetDataReportingMode(string toyId,bool open)
        {
            int index = allToys.FindIndex(t => t.identifier == toyId);
            if (index != -1)
            {
                if (open)
                {
                    sendCommand(toyId, COMMAND_SETDR, 1);
                    sendCommand(toyId, COMMAND_SETSHAKE, 1);
                    if (reportingModeOpen.ContainsKey(toyId))
                    {
                        reportingModeOpen[toyId] = true;
                    }
                    else
                    {
                        reportingModeOpen.Add(toyId,true);
                    }
                }
                else
                {
                    sendCommand(toyId, COMMAND_SETDR, 0);
                    sendCommand(toyId, COMMAND_SETSHAKE, 0);
                    if (reportingModeOpen.ContainsKey(toyId))
                    {
                        reportingModeOpen[toyId] = false;
                    }
                    else
                    {
                        reportingModeOpen.Add(toyId, false);
                    }
                }
                               
            }
        }

        private void OnApplicationQuit()
        {
            stopSearch();
        }

        private SupportMotors GetMultiplyCommandsRank(string type)
        {
            if (supportMotorsDic.ContainsKey(type.ToLower()))
            {
                return supportMotorsDic[type.ToLower()];
            }
            return null;
        }

        private bool isSupportMultiplyCommand(string id)
        {
            BrilenorOSXToy toy = allToys.Find(t => t.identifier == id);
            if (toy == null)
            {
                return false;
            }
            string type = getType(id);
            if (type != "Other")
            {
                SupportMultiply support;
                if (supportMultiplyDic.TryGetValue(type.ToLower(), out support))
                {
                    if (support.minv <= Convert.ToInt32(toy.version) && support.maxv >= Convert.ToInt32(toy.version))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void WriteMultiplyCommand(string id, List<BrilenorCommand> commands, bool needClear = false)
        {
            string type = getType(id);
            if (type != "")
            {
                SupportMotors motors = GetMultiplyCommandsRank(type);
                if (motors != null)
                {
                    SupportMultiply support;
                    if (supportMultiplyDic.TryGetValue(type.ToLower(), out support))
                    {
                        BrilenorCommand single = commands.Find(t => t.type == BrilenorCommandType.VIBTATE);
                        if(single != null)
                        {
                            if (motors.motorsCommand.Contains(BrilenorCommandType.VIBTATE1))
                            {
                                BrilenorCommand v1 = commands.Find(t => t.type == BrilenorCommandType.VIBTATE1);
                                if (v1 == null)
                                {
                                    v1 = new BrilenorCommand();
                                    v1.type = BrilenorCommandType.VIBTATE1;
                                    v1.value = single.value;
                                    commands.Add(v1);
                                }
                            }
                            if (motors.motorsCommand.Contains(BrilenorCommandType.VIBTATE2))
                            {
                                BrilenorCommand v2 = commands.Find(t => t.type == BrilenorCommandType.VIBTATE2);
                                if (v2 == null)
                                {
                                    v2 = new BrilenorCommand();
                                    v2.type = BrilenorCommandType.VIBTATE2;
                                    v2.value = single.value;
                                    commands.Add(v2);
                                }
                            }
                            if (motors.motorsCommand.Contains(BrilenorCommandType.VIBTATE3))
                            {
                                BrilenorCommand v3 = commands.Find(t => t.type == BrilenorCommandType.VIBTATE3);
                                if (v3 == null)
                                {
                                    v3 = new BrilenorCommand();
                                    v3.type = BrilenorCommandType.VIBTATE3;
                                    v3.value = single.value;
                                    commands.Add(v3);
                                }
                            }
                        }
                        string commandStr = support.order == null ? "" : support.order;
                        for (int i = 0; i < motors.motorsCommand.Count; i++)
                        {
                            BrilenorCommand find = commands.Find(t => t.type == motors.motorsCommand[i]);
                            if (find != null)
                            {
                                commandStr = commandStr + ":" + find.value.ToString();
                            }
                            else
                            {
                                commandStr = commandStr + ":-1";
                            }
                        }
                        commandStr += ";";
                        int index = allToys.FindIndex(t => t.identifier == id);
                        if (index >= 0)
                        {
                            sendMultiplyCommandWithToyId(id, commandStr);
                        }
                    }
                }
            }
        }
    }

    //namespace End
}
