/*
 * Radio-style server choice. Start turns on the toggle whose server matches the saved address.
 * Each handler writes its own server's address to Save.serverAddress when its toggle turns on. If
 * the saved address matches none of the four servers, no toggle is turned on. The order of checks
 * in Start differs from the order of the handlers below, but each saved address can match only one
 * of the four branches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ninja
{
    public class ServerToggleManager : MonoBehaviour
    {
        public Toggle prod;
        public Toggle demo;
        public Toggle staging;
        public Toggle dev;

        void Start()
        {
            // If the handlers are wired to these toggles' value changes, turning one on here only
            // writes the same address back.
            string savedServer = Save.serverAddress;
            if (savedServer == WebTools.prodServer)
            {
                prod.isOn = true;
            }
            else if (savedServer == WebTools.demoServer)
            {
                demo.isOn = true;
            }
            else if (savedServer == WebTools.stagingServer)
            {
                staging.isOn = true;
            }
            else if (savedServer == WebTools.devServer)
            {
                dev.isOn = true;
            }
        }

        public void ClickedProductionServerToggle(bool isOn)
        {
            // Only the on event writes, so when one toggle switches off and another on, the
            // address of the one turned on is kept.
            if (isOn)
            {
                Save.serverAddress = WebTools.prodServer;
            }
        }

        public void ClickedDemoServerToggle(bool isOn)
        {
            if (isOn)
            {
                Save.serverAddress = WebTools.demoServer;
            }
        }

        public void ClickedStagingServerToggle(bool isOn)
        {
            if (isOn)
            {
                Save.serverAddress = WebTools.stagingServer;
            }
        }

        public void ClickedDevelopmentServerToggle(bool isOn)
        {
            if (isOn)
            {
                Save.serverAddress = WebTools.devServer;
            }
        }
    }
}
