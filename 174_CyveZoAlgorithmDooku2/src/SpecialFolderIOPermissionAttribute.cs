/*
 * Code-access security attribute that grants file IO permission on a special folder. Unrestricted
 * starts true and turns false once Folder or Access is set, so CreatePermission gives an
 * unrestricted FileIOPermission only when neither was set.
 */
using System;
using System.Security;
using System.Security.Permissions;

namespace CyveZo.Algorithm.Dooku2
{
  [Serializable]
  [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)
  ]
  public sealed class SpecialFolderIOPermissionAttribute : CodeAccessSecurityAttribute
  {
    private Environment.SpecialFolder _folder;
    private FileIOPermissionAccess _access;

    public SpecialFolderIOPermissionAttribute(SecurityAction action)
      : base(action)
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

    public override IPermission CreatePermission()
    {
        if (Unrestricted)
        {
            return new FileIOPermission(PermissionState.Unrestricted);
        }
        else
        {
            // The folder path is resolved only when the permission is created. When only Folder is
            // set, Access keeps its enum default.
            return new FileIOPermission(Access, Environment.GetFolderPath(Folder));
        }
    }
  }
}
