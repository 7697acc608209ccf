/*
 * Adds VMC receiving and sending around the object named "Character" that BuildTracking creates,
 * so it must run after BuildTracking. GameObject.Find returns null for a missing or inactive
 * object. The receiver is disabled until switched on, and the sender's toggles and inputs are
 * placed in a new group under "Settings/Avatar".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>The VMC receiver (off until switched on) and sender on the default character, with the sender's settings.</summary>
        static void BuildVMC(Transform canvas)
        {
            var character = GameObject.Find("Character");
            var receiverObject = new GameObject("VMCReceiver");
            // The object is deactivated before its components are added, so their Awake and Start
            // wait until something activates it.
            receiverObject.SetActive(false);
            receiverObject.AddComponent<uOSC.uOscServer>().port = 39539;
            var receiver = receiverObject.AddComponent<EVMC4U.ExternalReceiver>();
            receiver.Model = character;
            receiver.RootPositionTransform = receiver.RootRotationTransform = character.transform;
            // This is the world position of the hips at build time. With the character left at the
            // origin, that is (0, 1, 0) from the Skeleton table.
            receiver.hipsPosition = character.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Hips).position;

            var sender = new GameObject("VMCSender", typeof(VMCSendData), typeof(VMCEarlySendTrigger));
            var sendData = sender.GetComponent<VMCSendData>();
            sender.GetComponent<VMCEarlySendTrigger>().sender = sendData;
            sendData.UpdateModel(character);

            var panel = UI("VMCSender", canvas.Find("Settings/Avatar"), typeof(VerticalLayoutGroup)).transform;
            SettingToggle(panel, "Send", "Send VMC data", false, "VMCSend").onValueChanged.AddListener(sendData.SetSending);
            var host = InputField(panel, "Host", "127.0.0.1");
            var hostSetting = host.gameObject.AddComponent<SettingInput>();
            hostSetting.settingName = "VMCSendHost";
            hostSetting.defaultValue = "127.0.0.1";
            host.onValueChanged.AddListener(sendData.SetHost);
            var port = InputField(panel, "Port", "39539");
            var portSetting = port.gameObject.AddComponent<SettingInput>();
            portSetting.settingName = "VMCSendPort";
            portSetting.defaultValue = "39539";
            port.onValueChanged.AddListener(sendData.SetPort);
            SettingToggle(panel, "SendEarly", "Send early", false, "VMCSendEarly").onValueChanged.AddListener(sendData.SetSendEarly);
        }
    }
}
