/*
 * Abstract base for contact details; its constructor creates an empty SO_Address, so Address
 * starts non-null.
 */
using Newtonsoft.Json;
using System;

namespace VeldeLin
{
    [Serializable]
    public abstract class BaseDetailsData
    {
        public BaseDetailsData()
        {
            Address = new SO_Address();
        }

        public SO_Address Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
