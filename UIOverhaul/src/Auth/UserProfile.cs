using System;

namespace UIOverhaul.Auth
{
    /// <summary>
    /// The signed-in user as the sign-in service sends them; the report's author fields.
    /// </summary>
    [Serializable]
    public class UserProfile
    {
        public string name_surname;
        public string firm;
        public string phone;
        public string email;
    }
}
