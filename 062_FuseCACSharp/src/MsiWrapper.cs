/*
 * Wraps a Windows Installer session or product for the custom action: it reads and sets
 * properties, evaluates conditions, and inserts temporary table rows that build a market selection
 * dialog. The int constructor binds to a custom action handle and decides whether the action runs
 * deferred. If it does, CustomActionData is parsed into a dictionary, because GetProperty then
 * reads only from that dictionary and a few installer-provided properties. The string constructor
 * opens an installed product by its code instead. Close disposes both handles, after which the
 * instance methods see null and do nothing or return empty values.
 */
using FuseCACSharp.DataAccess;
using static MinoNex.Interop.Msi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace FuseCACSharp
{
    internal class MsiWrapper
    {
        #region Private Member Variables

        /// <summary>
        /// Installer session object. It is null when the handle could not be bound or after Close,
        /// and the instance methods check it first.
        /// </summary>
        private MinoNex.Interop.Msi.Install _install;
        /// <summary>
        /// Database of the session, where the temporary rows are inserted; null when it is not
        /// available.
        /// </summary>
        private MinoNex.Interop.Msi.Database _database;

        #endregion

        #region win32 MSI API Imports
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiOpenProduct(string szProduct, out IntPtr hProduct);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetProductInfo(string productCode, string property, [Out] StringBuilder info, ref int len);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiQueryProductState(string productCode);
        #endregion

        #region MSI Constants
        const int INSTALLSTATE_UNKNOWN      = -1;
        const int INSTALLSTATE_ADVERTISED   =  1;   // product is advertised but not installed.
        const int INSTALLSTATE_ABSENT       =  2;   // product is installed for a different user.
        const int INSTALLSTATE_DEFAULT      =  5;   // product is installed for the current user.
        /// <summary>
        /// Prefix for market-specific keys: a market with Id "US" gets the Binary and Control key
        /// "Flag_US".
        /// </summary>
        const string TABLE_KEY_NAME         = "Flag_";
        #endregion

        #region Public Properties

        /// <summary>
        /// Set by the handle constructor when the session runs scheduled, rollback or commit. It
        /// switches GetProperty to the parsed CustomActionData.
        /// </summary>
        public bool IsDefered { get; set; }

        /// <summary>
        /// Evaluate an MSI conditional statement for the given installation package.
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        /// 
        public bool Evaluate(string condition)
        {
            Logger.Instance().Write("MsiWrapper.Evaluate");
            // Deferred mode is only logged, not blocked, so the call below still runs. A null
            // session returns false before that.
            if (IsDefered)
            {
                Logger.Instance().Write("MsiWrapper.Evaluate is not supported in Defered mode! EvaluateCondition below will throw");
            }

            if (this._install == null)
            {
                Logger.Instance().Write("_install is null");
                return false;
            }

            return this._install.EvaluateCondition(condition);
        }
        /// <summary>
        /// Key/value pairs parsed from CustomActionData. It is filled only in deferred mode and
        /// cleared on every reload.
        /// </summary>
        private Dictionary<string, string> _DeferedProps = new Dictionary<string, string>();
        #endregion

        #region Constructors
        /// <summary>
        /// Instanciates an MsiWrapper object to access the MSI variables
        /// through the given custom action handle.
        /// </summary>
        /// <param name="MsiHandle"></param>
        public MsiWrapper(int MsiHandle)
        {
            Logger.Instance().Write("MsiWrapper");

            // The try below catches errors from reading ActiveDatabase, so a missing database
            // leaves _database null without stopping construction.
            _install = MinoNex.Interop.Msi.CustomActionHandle(MsiHandle);
            Logger.Instance().Write("CustomActionHandle");

            if (this._install == null)
            {
                Logger.Instance().Write("_install is null");
            }

            try
            {
                if (this._install.ActiveDatabase == null)
                {
                    Logger.Instance().Write("_install.ActiveDatabase is null");
                }
                else
                {
                    this._database = this._install.ActiveDatabase;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().Write(ex.Message + " Stack: " + ex.StackTrace);
            }
            this.ProductCode = "";

            // Must be set before LoadDeferedProperties, which returns at once when not deferred.
            // It must also come before the GetProperty call below, which in deferred mode sees
            // only parsed CustomActionData.
            this.IsDefered = _install.GetMode(RunMode.Scheduled)
                || _install.GetMode(RunMode.Rollback)
                || _install.GetMode(RunMode.Commit);

            LoadDeferedProperties();

            // Language falls back from the session's value to ProductLanguage, then to 1033. In
            // deferred mode ProductLanguage is found only if it was passed in CustomActionData, so
            // otherwise the result is 1033.
            if (_install.Language != 0)
            {
                this.Language = _install.Language;
            }
            else
            {
                int lang = 0;
                if (int.TryParse(GetProperty("ProductLanguage"), out lang))
                {
                    this.Language = lang;
                }
                else
                {
                    this.Language = 1033;
                }
            }

            Logger.Instance().Write("Language=" + this.Language.ToString());
        }

        /// <summary>
        /// Instanciates an MsiWrapper object to access the MSI variables
        /// for the package referenced in the given context.
        /// </summary>
        /// <param name="productCode"></param>
        public MsiWrapper(string productCode)
        {
            try
            {
                IntPtr hProduct;
                // A zero handle means the product could not be opened, and nRC holds the error;
                // _install then stays null and the instance methods return early. ProductLanguage
                // is parsed with InvariantCulture, and a non-numeric value throws into the catch,
                // leaving Language at 0. IsDefered stays false with this constructor.
                int nRC = MsiWrapper.MsiOpenProduct(productCode, out hProduct);
                int iprodH = hProduct.ToInt32();
                if (iprodH != 0)
                {
                    _install = MinoNex.Interop.Msi.CustomActionHandle(iprodH);
                    _database = _install.ActiveDatabase;

                    this.Language = int.Parse(_install.GetProperty("ProductLanguage"), CultureInfo.InvariantCulture);
                }
                else
                {
                    Logger.Instance().Write("Error Opening MSI Db with Errorcode ->{0}" + nRC.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().Write(ex.Message);
            }

           
        }

        /// <summary>
        /// Gets the Product Code of the target Product.
        /// </summary>
        public string ProductCode { get; set; }
        #endregion

        #region Public Methods
        public int Language { get; set; }
        /// <summary>
        /// Gets an MSI property given property name and product code. 
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        /// 
        internal static string GetProperty(string productCode, string property)
        {
            // iRc is the buffer capacity in characters going in and the length the call writes
            // back.
            int iRc = 512;
            StringBuilder szOut = new StringBuilder(iRc);

            try
            {
                // Only an exception from the call gives the empty string. A nonzero return code is
                // not examined, and the builder's content is returned as it stands.
                MsiGetProductInfo(productCode, property, szOut, ref iRc);
            }
            catch
            {
                return "";
            }

            if (szOut != null)
                return szOut.ToString();
            else
                return "";
        }



        /// <summary>
        /// Gets the installation status of the given product code. 
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        /// 
        internal static bool IsInstalled(string productCode)
        {
            // True only for INSTALLSTATE_DEFAULT. Advertised, absent, unknown or any other state,
            // including the state for an invalid code, gives false.
            int iRc = MsiWrapper.MsiQueryProductState(productCode);

            if (iRc == INSTALLSTATE_DEFAULT)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Parses CustomActionData written as key=value pairs separated by spaces, where a value in
        /// double quotes may contain spaces. Example: A=1 B="x y" C=z gives A to 1, B to x y and C
        /// to z, and a later duplicate key overwrites an earlier one. Keys cannot contain '=',
        /// unquoted values cannot contain spaces, and quoted values cannot contain '"'.
        /// </summary>
        internal void LoadDeferedProperties()
        {
            Logger.Instance().Write("LoadDeferedProperties");
            try
            {
                _DeferedProps.Clear();
                if (!IsDefered)
                {
                    return;
                }
                string rawData = _install.GetProperty("CustomActionData");

                if (string.IsNullOrEmpty(rawData))
                {
                    return;
                }

                int i = 0; // pos in string
                int j = 0; // compare with i to check if -1

                while (i < rawData.Length)
                {
                    // Trailing spaces, or a string ending in '=', raise an index exception that
                    // ends parsing through the catch. Pairs stored before that remain.
                    while (rawData[i] == ' ') { i++; }

                    j = rawData.IndexOf("=", i);
                    if (j == -1)
                    {
                        break;
                    }
                    string key = rawData.Substring(i, j - i);

                    string separator = " ";
                    int valueStartIndex = 1;

                    // For a quoted value, valueStartIndex 2 skips the opening quote here and, at
                    // the end, the closing quote plus the one space after it. In A=1 B="x y" C=z
                    // the value of B spans indexes 7 to 9, and i resumes at 12 on C.
                    if (rawData[j + 1] == '\"')
                    {
                        separator = "\"";
                        valueStartIndex = 2;
                    }

                    i = j + valueStartIndex;

                    j = rawData.IndexOf(separator, i);
                    // The last unquoted value has no space after it, so it runs to the end of the
                    // string. An unclosed quote instead stops parsing and drops that pair.
                    if (j == -1 && separator == " ")
                    {
                        j = rawData.Length;
                    }
                    if (j == -1)
                    {
                        break;
                    }
                    string value = rawData.Substring(i, j - i);

                    _DeferedProps[key] = value;
                    Logger.Instance().Write(key + '=' + value);
                    i = j + valueStartIndex;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().Write(ex.Message + " Stack: " + ex.StackTrace);
            }
        }


        /// <summary>
        /// Gets the given MSI property using the given key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>

        internal string GetProperty(string key)
        {
            // Without a session every key reads as an empty string.
            if (this._install == null)
            {
                Logger.Instance().Write("_install is null");
                return "";
            }
            else if (IsDefered)
            {
                // In deferred mode, parsed CustomActionData is checked first. Only the three
                // properties the installer still exposes to deferred actions are then read live,
                // and any other key returns empty.
                if (_DeferedProps.ContainsKey(key))
                {
                    Logger.Instance().Write(key + "=" + _DeferedProps[key]);
                    return _DeferedProps[key];
                }
                else if (key == "CustomActionData" ||
                    key == "ProductCode" ||
                    key == "UserSID")
                {
                    Logger.Instance().Write(key + "=" + _install.GetProperty(key));
                    return _install.GetProperty(key);
                }
                else
                {
                    Logger.Instance().Write(key + " is not accessible in defered mode. Set it in a Type 51 Custom Action");
                    return "";
                }
            }
            else
            {
                return this._install.GetProperty(key);
            }
        }

        /// <summary>
        /// Sets the given MSI property using the given key and value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        internal void SetProperty(string key, string value)
        {
            // Without a session the value is dropped without any log line.
            if (this._install == null)
                return;

            this._install.SetProperty(key, value);
            Logger.Instance().Write(key + " was set to " + value);
        }

        /// <summary>
        /// Reads the markets from a MarketList and creates the ComboBox,
        /// Control and ControlCondition entries for each market found.
        /// </summary>
        /// <param name="marketList"></param>
        internal void DisplayMarketList(MarketList marketList)
        {
            int index = 0;
            // Each market gets a combo item, a bitmap control and show/hide conditions. A failed
            // row is logged inside its method, and the loop moves on to the next market. The
            // bitmap controls refer to Binary rows that CreateBinaryEntry inserts under the same
            // key.
            foreach (Market market in marketList)
            {
                index++;
                CreateComboBoxEntry(market, index);
                CreateControlEntry(market);
                CreateControlConditionEntry(market);
            }
        }
        /// <summary>
        /// Inserts a temporary Binary row keyed Flag_&lt;Id&gt;, with market.Image passed as the
        /// stream source. It is skipped when there is no session, no database or an empty Image.
        /// Temporary rows exist only in the session's open database and are not saved to the
        /// package, and failures are logged, not thrown.
        /// </summary>
        internal void CreateBinaryEntry(Market market)
        {
            try
            {
                if ((this._install == null) || (this._database == null) || (market.Image == ""))
                    return;
                View   view = this._database.OpenView("SELECT * FROM Binary");
                view.Execute();
                Record record = new Record(2);

                string key = TABLE_KEY_NAME + market.Id.ToString();
                record.SetString(1, key);
                record.SetStream(2, market.Image);

                view.Modify(ModifyMode.InsertTemporary, record);
                record.Dispose();
                view.Dispose();

                string log = "CreateBinaryEntry " + TABLE_KEY_NAME + market.Id.ToString();
                Logger.Instance().Write(log);
            }
            catch
            {
                Logger.Instance().Write("CreateBinaryEntry" + market.DisplayName + " failed");
            }
        }
        /// <summary>
        /// Adds an item to the COUNTRY list: the order comes from market.Index, the value is the
        /// market Id and the text is its DisplayName. Unlike the other Create methods, it does not
        /// need an Image.
        /// </summary>
        internal void CreateComboBoxEntry(Market market, int index)
        {
            if ((this._install == null) || (this._database == null))
                return;

            try
            {
                View   view   = this._database.OpenView("SELECT * FROM ComboBox");
                view.Execute();
                Record record = new Record(4);

                record.SetString(1, "COUNTRY");
                record.SetInteger(2, market.Index);
                record.SetString(3, market.Id);
                record.SetString(4, market.DisplayName);

                view.Modify(ModifyMode.InsertTemporary, record);
                record.Dispose();
                view.Dispose();

                Logger.Instance().Write("CreateComboBoxEntry" + market.DisplayName + " successfull");
            }
            catch
            {
                Logger.Instance().Write("CreateComboBoxEntry" + market.DisplayName + " failed");
            }
        }

        /// <summary>
        /// Adds a Bitmap control named Flag_&lt;Id&gt; to the MarketSelection dialog. The record
        /// follows the Control table's column order: dialog, name, type, X, Y, width, height,
        /// attributes, property, text, next, help. Every market's bitmap uses the same rectangle,
        /// and CreateControlConditionEntry leaves only the chosen one visible.
        /// </summary>
        internal void CreateControlEntry(Market market)
        {
            if ((this._install == null) || (this._database == null) || (market.Image == ""))
                return;

            try
            {
                View   view = this._database.OpenView("SELECT * FROM Control");
                view.Execute();

                /*Create Control for toggle*/
                string imagesource = TABLE_KEY_NAME + market.Id.ToString();
                string value = TABLE_KEY_NAME + market.Id.ToString();

                Record record1 = new Record(12);
                record1.SetString(1, "MarketSelection");
                record1.SetString(2, value);
                record1.SetString(3, "Bitmap");
                record1.SetInteger(4, 229);
                record1.SetInteger(5, 104);
                record1.SetInteger(6, 64);
                record1.SetInteger(7, 44);
                record1.SetInteger(8, 1);
                record1.SetString(9, "");
                // A Bitmap control's Text column names its Binary row, here the same Flag_<Id> key
                // that CreateBinaryEntry uses.
                record1.SetString(10, imagesource);
                record1.SetString(11, "");
                record1.SetString(12, "");

                view.Modify(ModifyMode.InsertTemporary, record1);
                record1.Dispose();
                view.Dispose();

                Logger.Instance().Write("CreateControlEntry" + market.DisplayName + " succesfull");
            }
            catch
            {
                Logger.Instance().Write("CreateControlEntry" + market.DisplayName + " failed");
            }
        }

        /// <summary>
        /// Adds two conditions per market: Show when COUNTRY equals its Id and Hide otherwise, so
        /// for Id "US" they are COUNTRY="US" and COUNTRY&lt;&gt;"US". Picking a market in the
        /// COUNTRY combo box therefore changes which of the stacked flags is shown.
        /// </summary>
        internal void CreateControlConditionEntry(Market market)
        {
            if ((this._install == null) || (this._database == null) || (market.Image == ""))
                return;

            try
            {
                View   view = this._database.OpenView("SELECT * FROM ControlCondition");
                view.Execute();

                string value = TABLE_KEY_NAME + market.Id.ToString();
                string action = "COUNTRY=\"" + market.Id.ToString() + "\"";
                string log1 = "ControlCondition " + action;
                Logger.Instance().Write(log1);

                /*Create Control for toggle*/
                Record record1 = new Record(4);
                record1.SetString(1, "MarketSelection");
                record1.SetString(2, value);
                record1.SetString(3, "Show");
                record1.SetString(4, action);
                view.Modify(ModifyMode.InsertTemporary, record1);

                action = "COUNTRY<>\"" + market.Id.ToString() + "\"";
                log1 = "ControlCondition " + action;
                Logger.Instance().Write(log1);

                /*Create Cotrol for toggle background*/
                Record record2 = new Record(4);
                record2.SetString(1, "MarketSelection");
                record2.SetString(2, value);
                record2.SetString(3, "Hide");
                record2.SetString(4, action);
                view.Modify(ModifyMode.InsertTemporary, record2);

                record2.Dispose();
                record1.Dispose();
                view.Dispose();
                Logger.Instance().Write("CreateControlConditionEntry" + market.DisplayName + " succesfull");
            }
            catch
            {
                Logger.Instance().Write("CreateControlConditionEntry" + market.DisplayName + " failed");
            }
        }

        /// <summary>
        /// Gets whether the installation source originated from a CD or not.
        /// </summary>
        /// <returns></returns>
        /// 
        internal bool IsMediaCD()
        {
            // Always returns false; nothing about the media is inspected.
            bool blnIsMediaCD = false;

            return blnIsMediaCD;
        }

        /// <summary>
        /// Releases the reference to the MSI.
        /// </summary>
        /// <returns></returns>
        internal int Close()
        {
            // Disposes the session and the database and sets both to null, so later calls fall
            // into the null checks. A second call does nothing, and the return value is always 0.
            if (this._install != null)
            {
                this._install.Dispose();
                this._install = null;
            }

            if (this._database != null)
            {
                this._database.Dispose();
                this._database = null;
            }

            return 0;
        }
        #endregion
    }
}
