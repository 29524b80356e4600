/*
 * Plain data holder for one call-log entry: time, phone number and duration in seconds.
 */
using System;
using Android.Content;
using Android.Provider;

namespace ProMISe.Droid
{
    public class CallLogItem
    {
        public DateTime Timestamp { get; set; }
        public string PhoneNumber { get; set; }
        public int CallDurationSeconds { get; set; }
    }
}
