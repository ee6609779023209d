/*
 * Decides whether a value passes an update rule written as six dot-separated fields. The first
 * field is a ROLE_TYPE number, and the next one or two fields are integer operands. The Role
 * setter validates and splits the rule once; IsApplayRole then parses the value and tests it
 * against the stored fields.
 */
using System;

namespace Updater.Busineslogic
{
    public class RoleManager
    {
        //role formato
        // ROLE_TYPE : EQUAL , BETWEEN , GREATER_THAN , SMALLER_THAN ; 
        #region Değişkenler
        private const char SPLITE_LETTER = '.';
        private const int ROLE_LENGTH = 6;
        private const string DEFAULT_ROLE = "0.0.0.0.0.0";
        private string[] roleArray;
        #endregion
       

        #region Constructor
        public RoleManager()
        {
            Role = DEFAULT_ROLE;
        }
        public RoleManager(string role)
        {
            Role = role;
        }
        #endregion

       

        #region Properties

        public string Role
        {
            get { return _role; }
            // An empty rule, or one with other than six fields, falls back to the default rule,
            // which accepts every value; a null rule makes the split throw.
            set { _role = value;
                if (_role == string.Empty)
                {
                    _role = DEFAULT_ROLE;
                }
                if (spliteRole(_role).Length != ROLE_LENGTH)
                {
                    _role = DEFAULT_ROLE;
                }
                roleArray = spliteRole(Role);
            }
        }
        private string _role = "";

        #endregion

        #region Public Methods
        /// <summary>
        /// Non-numeric fields and values parse as 0. With rule "2.5.10.0.0.0", value "7" passes
        /// because BETWEEN is exclusive, while "5" and "10" fail. An unknown type such as
        /// "9.1.0.0.0.0" always returns false.
        /// </summary>
        public bool IsApplayRole(string value)
        {
            int val = asInteger(value);
            if (Role == DEFAULT_ROLE)
            {
                return true;
            }
            if (asInteger(roleArray[0]) == (int)ROLE_TYPE.EQUAL && val==asInteger(roleArray[1]))
            {
                return true;
            }
            if (asInteger(roleArray[0]) == (int)ROLE_TYPE.BETWEEN && val > asInteger(roleArray[1]) && val < asInteger(roleArray[2]))
            {
                return true;
            }
            if (asInteger(roleArray[0]) == (int)ROLE_TYPE.GREATER_THAN && val > asInteger(roleArray[1]))
            {
                return true;
            }
            if (asInteger(roleArray[0]) == (int)ROLE_TYPE.SMALLER_THAN && val < asInteger(roleArray[1]))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Private Methods
        private string[] spliteRole(string role)
        {
            return role.Split(SPLITE_LETTER);
        }
        private int asInteger(string str)
        {
            int.TryParse(str, out int res);
            return res;
        }
        #endregion
    }
}
