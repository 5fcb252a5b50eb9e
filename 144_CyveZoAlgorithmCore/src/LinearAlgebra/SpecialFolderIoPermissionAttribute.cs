/*
 * A code access security attribute that grants file IO permission either without limits or for one
 * special folder. It starts unrestricted, and setting Folder or Access turns that off.
 */
using System;
using System.Security;
using System.Security.Permissions;

namespace CyveZo.Algorithm.Core.LinearAlgebra
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor |
AttributeTargets.Method | AttributeTargets.Assembly,
AllowMultiple = true,
Inherited = false)]
    [Serializable]
    public sealed class SpecialFolderIoPermissionAttribute : CodeAccessSecurityAttribute
    {
        private Environment.SpecialFolder _folder;
        private FileIOPermissionAccess _access;

        public SpecialFolderIoPermissionAttribute(SecurityAction action) : base(action)
        {
            Unrestricted = true;
        }

        public Environment.SpecialFolder Folder
        {
            get { return _folder; }
            set
            {
                _folder = value;
                Unrestricted = false;
            }
        }

        public FileIOPermissionAccess Access
        {
            get { return _access; }
            set
            {
                _access = value;
                Unrestricted = false;
            }
        }

        /// <summary>
        /// In the restricted case Folder is resolved to a path on the running machine, for the
        /// current user, each time a permission is created, and Access is granted on that path.
        /// </summary>
        public override IPermission CreatePermission()
        {
            if (Unrestricted)
            {
                return new FileIOPermission(PermissionState.Unrestricted);
            }

            // Created a sandboxed path related to the specified special folder.
            var path = Environment.GetFolderPath(Folder);
            return new FileIOPermission(Access, path);
        }
    }
}
