/*
 * On Android only, sends a DeviceHealth message every five seconds with the device serial from
 * android.os.Build and the battery level read from the system battery capacity file. On other
 * platforms the coroutine ends at once.
 */
using UnityEngine;

namespace Oblerio
{
    public class HealthMonitor : NetworkComponent
    {
        System.Collections.IEnumerator Start()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                yield break;
            }

            // DEVICE INIT
            AndroidJavaObject jo = new AndroidJavaObject("android.os.Build");
            string serial = jo.GetStatic<string>("SERIAL");

            // LOOP
            TpsNetworkWriter writer = null;
            WaitForSeconds wait = new WaitForSeconds(5);

            // enabled is checked before each five-second wait, so the first report goes out five
            // seconds after Start, and one more report can follow a disable.
            while (enabled)
            {
                yield return wait;
                
                writer = net.InitWriter(NetworkMessageType.DeviceHealth);
                writer.Write(serial);
                writer.Write(get_battery());
                net.SendUnReliable(writer.AsArray());
            }
        }

        float get_battery()
        {
            try
            {
                string battery_text = System.IO.File.ReadAllText("/sys/class/power_supply/battery/capacity");
                return float.Parse(battery_text);
            }
            catch(System.Exception)
            {
            }
            
            // Any read or parse failure yields -1.
            return -1f;
        }
        
    }
}
