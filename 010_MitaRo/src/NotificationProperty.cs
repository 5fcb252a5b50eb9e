/*
 * Lists the notification properties that are read and written through GetProperty and SetProperty
 * on the notification wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace MitaRo
{
    [Guid("62AF7C1A-E11A-4561-8442-EA199E5D623E")]
    public enum NotificationProperty
    {
        /// <summary>
        /// Values are implicit and count up from 0, so NP_TITLE is 0 and NP_CLIENT_ACTION, the 36th
        /// member, is 35. The COM object receives these numbers, so inserting or reordering members
        /// changes which property is meant.
        /// </summary>
        NP_TITLE,
        NP_DOWNLOAD_URL,
        NP_PRODUCT_CODE,
        NP_PRODUCT_VERSION,
        NP_ID,
        NP_PRODUCT_NAME,
        NP_DOWNLOAD_SIZE,
        NP_COMMAND_LINE,
        NP_TARGETDIR,
        NP_ADDITIONAL_INFO_URL,
        NP_DESCRIPTION,
        NP_CATEGORY,
        NP_LOCAL_FILENAME,
        NP_BASKET_PRIORITY,
        NP_BASKETABLE,
        NP_INSTALL_PACKAGE_TYPE,
        NP_AUTHENTICATION_REQUIRED,
        NP_INSTALL_INSTRUCTIONS,
        NP_TYPE,
        NP_AUTHENTICATION_QUESTION,
        NP_AUTHENTICATION_NOT_ENTITLED_MSG,
        NP_AUTHENTICATION_INFO_URL,
        NP_CALLOUT_URL,
        NP_SECURITY_TYPE,
        NP_SECURITY_SIGNATURE,
        NP_START_DATE,
        NP_EXPIRE_DATE,
        NP_NEW,
        NP_HIDDEN,
        NP_SECONDARY_URL,
        NP_DOWNLOAD_TYPE,
        NP_DBVERSION_ID,
        NP_PRODUCT_DISPLAY_NAME,
        NP_ELEVATION_REQUIRED,
        NP_SEVERITY,
        NP_CLIENT_ACTION
    }
}
