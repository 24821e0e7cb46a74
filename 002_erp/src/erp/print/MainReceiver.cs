/*
 * Gathers devices reported by Bluetooth discovery broadcasts into two lists, one for bonded or
 * bonding devices and one for unpaired ones, which the owning screen reads while a search runs.
 * Both lists must be assigned before the receiver is registered, because OnReceive adds to them
 * without a null check.
 */
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace erp.print
{
    [BroadcastReceiver(Enabled = true)]
    public class MainReceiver : BroadcastReceiver
    {
        public List<BluetoothDevice> BluetoothItems;
        public List<BluetoothDevice> UnBluetoothItems;
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            Bundle bundle = intent.Extras;
            ICollection<string> keys = bundle.KeySet();

            switch (action)
            {
                case BluetoothAdapter.ActionDiscoveryStarted:
                    break;
                case BluetoothAdapter.ActionDiscoveryFinished:
                    break;
                case BluetoothDevice.ActionFound:
                    BluetoothDevice d = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                    // A device already in either list is ignored, so repeated found broadcasts for
                    // one address add it only once.
                    foreach (BluetoothDevice item in BluetoothItems)
                    {
                        if (item.Address == d.Address)
                        {
                            return; 
                        }
                    }

                    foreach (BluetoothDevice item in UnBluetoothItems)
                    {
                        if (item.Address == d.Address)
                        {
                           return; 
                        }
                    }
                       
                    // A device that is still bonding is filed with the bonded ones.
                    switch (d.BondState)
                    {
                        case Bond.Bonded:
                            BluetoothItems.Add(d);
                            break;
                        case Bond.Bonding:
                             BluetoothItems.Add(d);
                            break;
                        case Bond.None:
                            UnBluetoothItems.Add(d);
                            break;
                        default:
                            break;
                    }
                    break;
                case BluetoothDevice.ActionBondStateChanged:
                    // Adds the device to the list for its new state without the address check used
                    // for found devices, and leaves any earlier entry in the other list.
                    BluetoothDevice d1 = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    switch (d1.BondState)
                    {
                        case Bond.Bonded:
                            BluetoothItems.Add(d1);
                            break;
                        case Bond.Bonding:
                            BluetoothItems.Add(d1);
                            break;
                        case Bond.None:
                            //已解除配对
                            UnBluetoothItems.Add(d1);
                            break;
                        default:
                            break;
                    }

                    break;
                default:
                    break;
            }
        }
    }
}
