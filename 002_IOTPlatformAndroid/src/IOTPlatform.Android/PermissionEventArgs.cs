/*
 * Event data with a permission result flag and its request code.
 */
using System;

namespace IOTPlatform.Droid
{
    public class PermissionEventArgs : EventArgs
    {
        public bool B_Permisson { get; set; }
        public int RequestCode { get; set; }
    }
}
