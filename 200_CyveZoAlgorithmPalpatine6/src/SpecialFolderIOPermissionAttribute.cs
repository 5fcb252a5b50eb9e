/*
 * Declares a code-access security attribute that builds a file I/O permission, either unrestricted
 * or scoped to one special folder's path. The constructor starts out unrestricted, and setting
 * Folder or Access turns that off; CreatePermission then reads both properties to choose which
 * permission to return.
 */
using System;
using System.Security;
using System.Security.Permissions;


namespace CyveZo.Algorithm.Palpatine6
{

    [AttributeUsage(AttributeTargets.Assembly |
                    AttributeTargets.Class |
                    AttributeTargets.Struct |
                    AttributeTargets.Constructor |
                    AttributeTargets.Method,
                    AllowMultiple = true, Inherited = false)]
    [Serializable()]
    public sealed class SpecialFolderIOPermissionAttribute
        : CodeAccessSecurityAttribute
    {
        private Environment.SpecialFolder _folder;
        private FileIOPermissionAccess _access;

        public SpecialFolderIOPermissionAttribute(SecurityAction action) : base(action)
        {
            // Stays unrestricted until a property setter clears it, so a bare attribute produces
            // an unrestricted permission.
            Unrestricted = true;
        }

        public Environment.SpecialFolder Folder
        {
            get => _folder;
            set
            {
                _folder = value;
                Unrestricted = false;
            }
        }

        public FileIOPermissionAccess Access
        {
            get => _access;
            set
            {
                _access = value;
                Unrestricted = false;
            }
        }

        public override IPermission CreatePermission()
        {
            FileIOPermission result;

            if (Unrestricted)
                result = new FileIOPermission(PermissionState.Unrestricted);
            else
                result = new FileIOPermission(Access, Environment.GetFolderPath(Folder));

            return result;
        }
    }
}
