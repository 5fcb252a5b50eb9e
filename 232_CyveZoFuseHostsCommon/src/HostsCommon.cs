using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Linq;

using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

using ICSharpCode.SharpZipLib.GZip;

namespace CyveZo.Fuse.Hosts.Common
{
    /// <summary>
    /// Encapsulates common functions used within Hosts projects.
    /// </summary>
    public static class HostsCommon
    {
        /// <summary>
        /// Determines if the <paramref name="dateTime"/> is newer than
        /// the session <see cref="Audiogram"/> CreationDate, checking the right ear first and then the left ear.
        /// </summary>
        /// <param name="dateTime">the DateTime to check against the session audiogram CreationDate</param>
        /// <returns>true if dateTime is not older than the first set session audiogram CreationDate, or if none is set</returns>
        public static bool IsNewerThanSession(DateTime dateTime)
        {
            if (dateTime == DateTime.MinValue)
                return false;

            if (Session.Instance.Audiograms[EarSide.RIGHT_EAR] != null)
                if (Session.Instance.Audiograms[EarSide.RIGHT_EAR].CreationDate != DateTime.MinValue)
                    return dateTime >= Session.Instance.Audiograms[EarSide.RIGHT_EAR].CreationDate;

            if (Session.Instance.Audiograms[EarSide.LEFT_EAR] != null)
                if (Session.Instance.Audiograms[EarSide.LEFT_EAR].CreationDate != DateTime.MinValue)
                    return dateTime >= Session.Instance.Audiograms[EarSide.LEFT_EAR].CreationDate;

            return true;
        }

        /// <summary>
        /// Determines if all intensity values of the curve are zero.
        /// </summary>
        /// <param name="curve"><see cref="SysCurve"/> to check for zero intensity values.</param>
        /// <returns>true if no curve pair has an intensity other than zero.</returns>
        public static bool IsZeroIntensityCurve(SysCurve curve)
        {
            if (curve.AssignedFrequencies.Count > 0)
                foreach (double freq in new List<double>(curve.Pairs.Keys))
                    if (curve[freq] != 0d)
                        return false;

            return true;
        }

        private static void ResetCurve(SysCurve curve)
        {
            if (curve.AssignedFrequencies.Count > 0)
                foreach (double freq in new List<double>(curve.Pairs.Keys))
                    curve[freq] = Double.NaN;
        }

        /// <summary>
        /// Initializes the Noah <see cref="AudiogramFramework"/> instances in the 
        /// <see cref="CyveZo.Fuse.Domain.Session"/> with the values of the <paramref name="audiograms"/>.
        /// </summary>
        /// <param name="audiograms">A <see cref="List{T}"/> of <see cref="Audiogram"/> 
        /// objects with data used to pupulate the Noah DomainSession Audiogram Framework.</param>
        public static void SetNoahAudiogramsInSession(List<Audiogram> audiograms)
        {
            // If the List of audiograms is null or empty, reset the backup audiograms
            if (audiograms == null || audiograms.Count <= 0)
            {
                Session.Instance.ReInitializeNoahAudiograms();
                Session.Instance.ShowNoahAudiograms = true;
                return;
            }

            // Populate audiogram backup framework
            foreach (Audiogram audiogram in audiograms)
            {
                EarSide ear = audiogram.EarSide;
                if (Session.Instance.NoahAudiograms[ear] != null)
                {
                    Audiogram newAudiogram = Session.Instance.NoahAudiograms[ear].Clone() as Audiogram;
                    if (newAudiogram != null)
                    {
                        newAudiogram.CreationDate = audiogram.CreationDate;

                        // AC    
                        SysCurve conventionalACCurve = audiogram.GetConventionalACCurve();
                        if (conventionalACCurve.AssignedFrequencies.Count > 0)
                        {
                            newAudiogram.SetConventionalACCurve(conventionalACCurve);
                        }
                        else
                        {
                            SysCurve newConventionalACCurve = newAudiogram.GetConventionalACCurve();
                            if (!IsZeroIntensityCurve(newConventionalACCurve))
                                ResetCurve(newConventionalACCurve);
                        }

                        SysCurve inSituACCurve = audiogram.GetInSituACCurve();
                        if (inSituACCurve.AssignedFrequencies.Count > 0)
                        {
                            newAudiogram.SetInSituACCurve(inSituACCurve);
                        }
                        else
                        {
                            SysCurve newInSituACCurve = newAudiogram.GetInSituACCurve();
                            if (!IsZeroIntensityCurve(newInSituACCurve))
                                ResetCurve(newInSituACCurve);
                        }

                        // Bone
                        if (audiogram.BoneConduction.AssignedFrequencies.Count > 0)
                            newAudiogram.BoneConduction = audiogram.BoneConduction;
                        else
                            ResetCurve(newAudiogram.BoneConduction);

                        // MCL
                        if (audiogram.MostComfortable.AssignedFrequencies.Count > 0)
                            newAudiogram.MostComfortable = audiogram.MostComfortable;
                        else
                            ResetCurve(newAudiogram.MostComfortable);

                        // UCL
                        SysCurve conventionalLDLCurve = audiogram.GetConventionalLDLCurve();
                        if (conventionalLDLCurve.AssignedFrequencies.Count > 0)
                            newAudiogram.SetConventionalLDLCurve(conventionalLDLCurve);
                        else
                            ResetCurve(newAudiogram.GetConventionalLDLCurve());

                        SysCurve inSituLDLCurve = audiogram.GetInSituLDLCurve();
                        if (inSituLDLCurve.AssignedFrequencies.Count > 0)
                            newAudiogram.SetInSituLDLCurve(inSituLDLCurve);
                        else
                            ResetCurve(newAudiogram.GetInSituLDLCurve());

                        // add completed audiogram to ear pairs
                        Session.Instance.NoahAudiograms.Add(ear, newAudiogram);
                        if (ear == EarSide.RIGHT_EAR)
                            Session.Instance.ShouldShowNoahAudiogramRight = true;
                        else if (ear == EarSide.LEFT_EAR)
                            Session.Instance.ShouldShowNoahAudiogramLeft = true;
                    } // newAudiogram 
                }// Noahaudigram
            }// foreach (Audiogram audiogram in audiograms)
        } // SetNoahAudiogramsInSession

        /// <summary>
        /// Sets <paramref name="audiograms"/> into the <see cref="CyveZo.Fuse.Domain.Session"/> instance.
        /// </summary>
        /// <param name="audiograms">A <see cref="Audiogram"/> List with data to use to pupulate the Domain Session Audiogram Framework.</param>
        public static void RefreshDomainAudiograms(List<Audiogram> audiograms)
        {
            if (audiograms == null)
            {
                Session.Instance.ReInitializeAudiograms();
                return;
            }

            foreach (Audiogram audiogram in audiograms)
            {
                EarSide ear = audiogram.EarSide;
                if (Session.Instance.Audiograms[ear] != null)
                {
                    Audiogram newAudiogram = Session.Instance.Audiograms[ear].Clone() as Audiogram;
                    if (newAudiogram != null)
                    {
                        newAudiogram.CreationDate = audiogram.CreationDate; 

                        SysCurve conventionalACCurve = audiogram.GetConventionalACCurve();
                        if (conventionalACCurve.AssignedFrequencies.Count > 0)
                        {
                            newAudiogram.SetConventionalACCurve(conventionalACCurve);
                        }
                        else
                        {
                            SysCurve newConventionalACCurve = newAudiogram.GetConventionalACCurve();
                            if (!IsZeroIntensityCurve(newConventionalACCurve))
                                ResetCurve(newConventionalACCurve);
                        }

                        // use imported in situ curves
                        SysCurve inSituCurve = audiogram.GetInSituACCurve();
                        if (inSituCurve.AssignedFrequencies.Count > 0)
                        {
                            newAudiogram.UsingInSituCurves = audiogram.UsingInSituCurves;
                            newAudiogram.SetInSituACCurve(inSituCurve);
                        }
                        else
                        {
                            SysCurve newInSituACCurve = newAudiogram.GetInSituACCurve();
                            if (!IsZeroIntensityCurve(newInSituACCurve))
                                ResetCurve(newInSituACCurve);
                        }

                        // bone conduction
                        if (audiogram.BoneConduction.AssignedFrequencies.Count > 0)
                            newAudiogram.BoneConduction = audiogram.BoneConduction;
                        else
                            ResetCurve(newAudiogram.BoneConduction);

                        // MCL
                        if (audiogram.MostComfortable.AssignedFrequencies.Count > 0)
                            newAudiogram.MostComfortable = audiogram.MostComfortable;
                        else
                            ResetCurve(newAudiogram.MostComfortable);

                        // Conventional UCL / LDL
                        SysCurve conventionalLDLCurve = audiogram.GetConventionalLDLCurve();
                        if (conventionalLDLCurve.AssignedFrequencies.Count > 0)
                            newAudiogram.SetConventionalLDLCurve(conventionalLDLCurve);
                        else
                            ResetCurve(newAudiogram.GetConventionalLDLCurve());

                        // InSitu UCL / LDL
                        SysCurve inSituLDLCurve = audiogram.GetInSituLDLCurve();
                        if (inSituLDLCurve.AssignedFrequencies.Count > 0)
                            newAudiogram.SetInSituLDLCurve(inSituLDLCurve);
                        else
                            ResetCurve(newAudiogram.GetInSituLDLCurve());

                        // Clear the host dirty flag.
                        newAudiogram.UsingHostAudiogram = newAudiogram.HasConventionalData();
                        newAudiogram.IsHostDirty = false;

                        Session.Instance.Audiograms.Add(ear, newAudiogram);
                    }
                }
            }
        } // RefreshDomainAudiograms

        /// <summary>
        /// Serializes a <see cref="IPersistableHostObject"/> into an XML format.
        /// </summary>
        /// <param name="obj">A <see cref="IPersistableHostObject"/> </param>
        /// <returns>The <see cref="String"/> representation of the <paramref name="obj"/>.</returns>
        public static string IPersistToString(IPersistableHostObject obj)
        {
            if (obj.XMLData.Length == 0)
            {
                return String.Empty;
            }

            String newLine = "\r\n";
            String strObjectString = String.Empty;

            try
            {
                // Get the string parameters. Version is a string, DataType is an int, and XMLData is a string
                strObjectString = "" + "<!-- Version: " + obj.Version + " -->" + newLine;
                strObjectString += "<!-- DomainType: " + ((int)obj.DataType).ToString(CultureInfo.InvariantCulture) + " -->" + newLine;
                strObjectString += obj.XMLData;

                // Terminators to identify beginning and end of object
                strObjectString += "<!-- End Object -->" + newLine;

                return strObjectString;
            }
            catch (Exception)
            {
                // Exception occurred, but we cannot propogate because
                // we are in an interface, return empty instead
                return String.Empty;
            }
        } // IPersistToString

        /// <summary>
        /// Deserialize an XML string into <see cref="IPersistableHostObject"/>.
        /// </summary>
        /// <param name="strObj">A string having XML serialized <see cref="IPersistableHostObject"/> .</param>
        /// <returns> A <see cref="List{T}"/> of the <see cref="IPersistableHostObject"/> objects derived from the <paramref name="strObj"/>.</returns>
        public static List<IPersistableHostObject> StringToIPersist(string strObj)
        {
            List<IPersistableHostObject> list = new List<IPersistableHostObject>();

            while (strObj.Length > 0)
            {
                IPersistableHostObject ipsbObject = new HostObject();

                // Read in the pieces
                int nIndex = strObj.IndexOf("-->\r\n", StringComparison.OrdinalIgnoreCase);
                string strVersion = strObj.Substring(0, nIndex + 5);
                strObj = strObj.Remove(0, nIndex + 5);

                nIndex = strObj.IndexOf("-->\r\n", StringComparison.OrdinalIgnoreCase);
                string strDomainType = strObj.Substring(0, nIndex + 5);
                strObj = strObj.Remove(0, nIndex + 5);

                nIndex = strObj.IndexOf("<!-- End Object -->", StringComparison.OrdinalIgnoreCase);
                string strXML = strObj.Substring(0, nIndex);
                strObj = strObj.Remove(0, nIndex);

                if (strObj.Length > "<!-- End Object -->\r\n".Length)
                    strObj = strObj.Remove(0, "<!-- End Object -->\r\n".Length);
                else
                    strObj = "";

                // Convert to the specific types
                // remove end-of-comment excess delimiters
                strVersion = strVersion.Remove(strVersion.Length - 5);
                strDomainType = strDomainType.Remove(strDomainType.Length - 5);
                // replace what comes before the value with an empty string
                strVersion = strVersion.Substring("<!-- Version: ".Length).Trim();
                strDomainType = strDomainType.Substring("<!-- DomainType: ".Length).Trim();

                // Now store them in the object
                ipsbObject.Version = strVersion;
                ipsbObject.DataType = (HostObjectTypes)int.Parse(strDomainType, CultureInfo.InvariantCulture);
                ipsbObject.XMLData = strXML;

                // Add the found object to the returned value
                list.Add(ipsbObject);
            }// while

            return list;
        } // StringToIPersist

        /// <summary>
        /// Creates a <see cref="IPersistableHostObject" /> <see cref="List{T}" /> with the contents of the 
        /// <paramref name="items" />.
        /// </summary>
        /// <param name="items">A list of <see cref="IPersistableHostObject"/>to initialize the base list.</param>
        public static List<IPersistableHostObject> ListCombine(params List<IPersistableHostObject>[] items)
        {
            List<IPersistableHostObject> result = new List<IPersistableHostObject>();
            foreach (var item in items) {
                if (item != null) {
                    result.AddRange(item.Where(i => i.XMLData.Length > 0));
                }
            }
            return result;
        }

        /// <summary>
        /// Populates a new <see cref="IPersistableHostObject" /> <see cref="List{T}" />
        /// with only created defined objects from both lists.
        /// Non-created defined objects are not combined.
        /// </summary>
        /// <param name="first">first <see cref="IPersistableHostObject"/> list.</param>
        /// <param name="second">second <see cref="IPersistableHostObject"/> list.</param>
        /// <returns>A <see cref="List{T}"/> of <see cref="IPersistableHostObject"/> objects without the empty elements.</returns>
        public static List<IPersistableHostObject> ListCombine(List<IPersistableHostObject> first, List<IPersistableHostObject> second)
        {
            List<IPersistableHostObject> list = new List<IPersistableHostObject>();

            // copy first list
            if (first != null)
            {
                for (int loop = 0; loop < first.Count; loop++)
                {
                    // no data means object was not created  
                    if (first[loop].XMLData.Length != 0)
                        list.Add(first[loop]);
                }
            }

            // copy second list
            if (second != null)
            {
                for (int loop = 0; loop < second.Count; loop++)
                {
                    // no data means object was not created  
                    if (second[loop].XMLData.Length != 0)
                        list.Add(second[loop]);
                }
            }

            return list;
        } // ListCombine


        /// <summary>
        /// Modifies <paramref name="publiclist" /> <see cref="Audiogram" /> framework based 
        /// on <paramref name="privatelist" /> <see cref="Audiogram" /> settings taking into 
        /// account the newer <see cref="Audiogram.CreationDate" />. Does not create audiogram
        /// framework items in <paramref name="publiclist" /> for orphaned <see cref="Audiogram" />
        /// framework items supplied in <paramref name="privatelist" /> if <paramref name="publiclist" />
        /// has less <see cref="Audiogram" /> framework items.
        /// </summary>
        /// <param name="privatelist">
        /// A <see cref="Audiogram" /> <see cref="List{T}" /> of lists - typically 
        /// domain <see cref="Audiogram" />s derived from Session data.
        /// </param>
        /// <param name="publiclist">
        /// A <see cref="Audiogram" /> <see cref="List{T}" /> of lists - typically 
        /// host <see cref="Audiogram" />s derived from Tuning data.
        /// </param> 
        /// <param name="actionTimeStamp">A <see cref="DateTime" /> for determining if a new host 
        /// data action has occurred since the previous session.</param>
        /// <returns>
        /// A <see cref="Audiogram" /> <see cref="List{T}" /> - typically merged data from both 
        /// host <see cref="List{T}" /> and session <see cref="List{T}" />.
        /// </returns>
        public static List<Audiogram> ReconsileAudiograms(List<Audiogram> privatelist, List<Audiogram> publiclist, DateTime actionTimeStamp)
        {
            List<Audiogram> newList = new List<Audiogram>();

            if (privatelist != null && publiclist != null)
            {
                // Prefer data from privatelist only if creation date is
                // within range set by actionTimeStamp.
                // Data in privatelist sourced from tuning database must
                // be created after the last session.

                foreach (Audiogram audinPublic in publiclist)
                {
                    Audiogram audinPrivate = privatelist.FirstOrDefault<Audiogram>(au => au.EarSide == audinPublic.EarSide);
                    if (audinPrivate != null)
                    {
                        if (audinPrivate.CreationDate >= actionTimeStamp)
                        {
                            newList.Add(audinPrivate);
                        }
                        else
                        {
                            // Update private audiogram in situ curves.
                            // Expect tag <UsingImportedInsituLDL> to be false
                            // and importedInSitu still true.
                            audinPublic.SetInSituACCurve(audinPrivate.GetInSituACCurve());
                            audinPublic.SetInSituLDLCurve(audinPrivate.GetInSituLDLCurve());
                            audinPublic.UsingInSituCurves = audinPrivate.UsingInSituCurves;
                            newList.Add(audinPublic);
                        }
                    }
                }
            }
            else if (publiclist != null)
            { 
                foreach (var item in publiclist)
                {
                    newList.Add(item);
                }
            }

            return newList;
        }

        /// <summary>
        /// Updates the <see cref="CyveZo.Fuse.Domain.Session"/> host data DateTimeOffset timestamp
        /// with the session <see cref="Audiogram" /> CreationDates if these are newer.
        /// </summary>
        public static void ReconcileHostDataTimestamp()
        {
            if (Session.Instance.TimestampHostData == null)
            {
                // No action to reconcile timestamp
                return;
            }

            Audiogram audinPrivateRight = Session.Instance.Audiograms[EarSide.RIGHT_EAR];
            Audiogram audinPrivateLeft = Session.Instance.Audiograms[EarSide.LEFT_EAR];

            if (audinPrivateRight != null)
            {
                DateTime actionTimeStampUtc = GetSessionHostDataTimestamp();
                DateTime audinPrivateRightUtc = audinPrivateRight.CreationDate.ToUniversalTime();

                if (audinPrivateRightUtc > actionTimeStampUtc)
                {
                    Session.Instance.TimestampHostData = new DateTimeOffset(audinPrivateRightUtc);
                }
            }

            if (audinPrivateLeft != null)
            {
                DateTime actionTimeStampUtc = GetSessionHostDataTimestamp();
                DateTime audinPrivateLeftUtc = audinPrivateLeft.CreationDate.ToUniversalTime();

                if (audinPrivateLeftUtc > actionTimeStampUtc)
                {
                    Session.Instance.TimestampHostData = new DateTimeOffset(audinPrivateLeftUtc);
                }
            }
        }

        /// <summary>
        /// Creates a new audiogram <see cref="Audiogram" /> <see cref="List{T}" />
        /// where each <see cref="Audiogram" /> is more conclusive, based on 
        /// <see cref="Audiogram.CreationDate" />.
        /// </summary>
        /// <param name="otherAudiograms">
        /// A <see cref="Audiogram" /> <see cref="List{T}" /> of lists - typically 
        /// from other session objects.
        /// </param>
        /// <param name="noahAudiograms">
        /// A <see cref="Audiogram" /> <see cref="List{T}" /> of lists - typically 
        /// NOAH <see cref="Audiogram" />s.
        /// </param>
        /// <returns>A <see cref="Audiogram" /> <see cref="List{T}" />
        /// where each <see cref="Audiogram" /> is more conclusive, based on 
        /// <see cref="Audiogram.CreationDate" />.</returns>
        public static List<Audiogram> ReconsileWithOthersAudiograms(List<Audiogram> otherAudiograms, List<Audiogram> noahAudiograms)
        {
            List<Audiogram> newList = new List<Audiogram>();

            if (otherAudiograms != null && noahAudiograms != null)
            {
                if (noahAudiograms.Count >= otherAudiograms.Count)
                {
                    // Prefer data from the noahAudiograms if valid AC data exists and a
                    // CreationDate more recent than otherAudiograms CreationDate
                    foreach (Audiogram noahAudiogram in noahAudiograms)
                    {
                        Audiogram otherAudiogram = otherAudiograms.FirstOrDefault<Audiogram>(au => au.EarSide == noahAudiogram.EarSide);
                        if (otherAudiogram != null)
                        {
                            if (otherAudiogram.CreationDate > noahAudiogram.CreationDate
                                && otherAudiogram.AirConduction != null && otherAudiogram.AirConduction.HasData())
                            {
                                newList.Add(otherAudiogram);
                            }
                            else if (noahAudiogram != null && noahAudiogram.HasACData())
                            {
                                // Update noah audiogram in situ flag and curve.
                                if (otherAudiogram.UsingInSituCurves)
                                {
                                    noahAudiogram.SetInSituACCurve(otherAudiogram.GetInSituACCurve());
                                    noahAudiogram.SetInSituLDLCurve(otherAudiogram.GetInSituLDLCurve());
                                    noahAudiogram.UsingInSituCurves = false;
                                }
                                newList.Add(noahAudiogram);
                            }
                        }
                        else
                        {
                            newList.Add(noahAudiogram);
                        }
                    }
                }
                else
                { 
                    // Prefer data from otherAudiograms if CreationDate is 
                    // more recent than noahAudiograms CreationDate
                    foreach (Audiogram otherAudiogram in otherAudiograms)
                    {
                        Audiogram noahAudiogram = noahAudiograms.FirstOrDefault<Audiogram>(au => au.EarSide == otherAudiogram.EarSide);
                        if (noahAudiogram != null)
                        {
                            if (otherAudiogram.CreationDate > noahAudiogram.CreationDate
                                && otherAudiogram.AirConduction != null && otherAudiogram.AirConduction.HasData())
                            {
                                newList.Add(otherAudiogram);
                            }
                            else
                            {
                                // Update noah audiogram in situ flag and curve.
                                if (otherAudiogram.UsingInSituCurves)
                                {
                                    noahAudiogram.SetInSituACCurve(otherAudiogram.GetInSituACCurve());
                                    noahAudiogram.SetInSituLDLCurve(otherAudiogram.GetInSituLDLCurve());
                                    noahAudiogram.UsingInSituCurves = false;
                                }
                                newList.Add(noahAudiogram);
                            }
                        }
                    }
                }
            }
            else if (otherAudiograms != null)
            {
                foreach (var audiogram in otherAudiograms)
                {
                    newList.Add(audiogram);
                }
            }
            else if (noahAudiograms != null)
            {
                foreach (var audiogram in noahAudiograms)
                {
                    newList.Add(audiogram);
                }
            }

            return newList;
        }

        /// <summary>
        /// Determines if <see cref="CyveZo.Fuse.Domain.Session" /> host data <see cref="DateTimeOffset" />  
        /// has a value returns the <see cref="DateTimeOffset" />, otherwise returns the <see cref="DateTime.MinValue" />.
        /// </summary>
        /// <returns>A <see cref="DateTime" /> value of <see cref="CyveZo.Fuse.Domain.Session" /> host data timestamp.</returns>
        public static DateTime GetSessionHostDataTimestamp()
        {
            if (Session.Instance.TimestampHostData.HasValue)
                return Session.Instance.TimestampHostData.Value.UtcDateTime;

            return DateTime.MinValue;
        }

        /// <summary>
        /// Deserializes the XML data of the <paramref name="list"/> into a new
        /// <see cref="XFittingData"/> instance and sets it as the session host fitting data.
        /// </summary>
        /// <param name="list">A <see cref="IPersistableHostObject"/> <see cref="List{T}" />.</param>
        /// <param name="sessionNotes">The <see cref="Session"/> notes.</param>
        /// <param name="sessionSubject">The <see cref="Session"/> subject.</param>
        public static void SetActiveProduct (List<IPersistableHostObject> list, string sessionNotes, string sessionSubject)
        {
            string[] xmlData = new string[list.Count];
            foreach (IPersistableHostObject ipers in list)
            {
                if (ipers != null)
                {
                    xmlData[list.IndexOf(ipers)] = ipers.XMLData;
                }
            }
            XFittingData xdata = new XFittingData();

            xdata.Deserialize(xmlData);

            Session.Instance.HostFittingData = xdata;
        } // SetActiveProduct

        /// <summary>
        /// Converts the <paramref name="data"/> object to a ZIP file, using the 
        /// serialization capabilities that are built into the .NET framework.
        /// </summary>
        /// <param name="data">The collection to be serialized into a zip file.</param>
        /// <returns>The <see cref="Byte" /> representation of the <paramref name="data"/>.</returns>
        public static byte[] GZIPObjectToByteArray(object data)
        {
            // Get the serializer
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();

            byte[] result;
            using (GZipOutputStream zipOut = new GZipOutputStream(memoryStream)) {
                zipOut.SetLevel(9);
                binaryFormatter.Serialize(zipOut, data);
                zipOut.Finish();
            }
            result = memoryStream.ToArray();

            memoryStream.Close();

            return result;
        } // GZIPObjectToByteArray

        /// <summary>
        /// Converts the input parameter <paramref name="zipped" /> object from a ZIP file to the original object, using the 
        /// serialization capabilities that are built into the .NET framework.
        /// </summary>
        /// <param name="zipped">The <see cref="Byte" /> array representation of the serialized zip file.</param>
        /// <returns>The deserialized <see cref="System.Object" /> representation of the <paramref name="zipped" />.</returns>
        public static object GZipByteArrayToObject (byte[] zipped)
        {
            if (zipped == null)
                return null;

            object result = null;
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new StoredStringBinder();
            MemoryStream memoryStream = new MemoryStream(zipped);

            using (GZipInputStream zipIn = new GZipInputStream(memoryStream)) {
                result = binaryFormatter.Deserialize(zipIn);
            }
            memoryStream.Close();

            return result;
        } // GZipByteArrayToObject 

        /// <summary>
        /// The stored host data is a string (see <see cref="GZIPObjectToByteArray"/>'s callers), which the
        /// formatter reads without binding a type; any type the stream asks to bind is refused.
        /// </summary>
        private sealed class StoredStringBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Stored host data holds a type other than a string: " + typeName);
            }
        }

        /// <summary>
        /// Deserializes <see cref="Audiogram" /> data into an <see cref="Audiogram" /> instance.
        /// </summary>
        /// <param name="audiogramData">XML Element containing <see cref="Audiogram" /> data to load.</param>
        public static Audiogram LoadAudiogramData(XElement audiogramData)
        {
            if (audiogramData == null)
                return null;

            XAttribute earSideAttribute = audiogramData.Attribute("EarSide");
            if (earSideAttribute == null || string.IsNullOrEmpty(earSideAttribute.Value))
                return null;

            Audiogram obsolete = null;
            try
            {
                Audiogram audiogram = new Audiogram((EarSide)System.Enum.Parse(typeof(EarSide), earSideAttribute.Value));

                XElement airConductionData = audiogramData.Element("AirConduction");
                XElement inSituAirConductionData = audiogramData.Element("InSituAirConduction");
                XElement boneConductionData = audiogramData.Element("BoneConduction");
                XElement loudnessDiscomfortData = audiogramData.Element("LoudnessDiscomfort");
                XElement inSitueLoudnessDiscomfortData = audiogramData.Element("InSitueLoudnessDiscomfort");
                XElement mostComfortableData = audiogramData.Element("MostComfortable");

                if (airConductionData != null)
                {
                    SysCurve curve = new SysCurve(CurveTypes.AirConduction);
                    LoadPoints(curve, airConductionData);
                    audiogram.SetConventionalACCurve(curve);
                }

                if (inSituAirConductionData != null)
                {
                    SysCurve curve = new SysCurve(CurveTypes.InSituAirConduction);
                    LoadPoints(curve, inSituAirConductionData);
                    audiogram.SetInSituACCurve(curve);
                }

                if (boneConductionData != null)
                {
                    SysCurve curve = new SysCurve(CurveTypes.BoneConduction);
                    LoadPoints(curve, boneConductionData);
                    audiogram.BoneConduction = curve;
                }

                if (loudnessDiscomfortData != null)
                {
                    SysCurve curve = new SysCurve(CurveTypes.LDL);
                    LoadPoints(curve, loudnessDiscomfortData);
                    audiogram.SetConventionalLDLCurve(curve);
                }

                if (inSitueLoudnessDiscomfortData != null)
                {
                    SysCurve curve = new SysCurve(CurveTypes.InSituUCL);
                    LoadPoints(curve, inSitueLoudnessDiscomfortData);
                    audiogram.SetInSituLDLCurve(curve);
                }

                if (mostComfortableData != null)
                {
                    SysCurve curve = new SysCurve(CurveTypes.MCL);
                    LoadPoints(curve, mostComfortableData);
                    audiogram.MostComfortable = curve;
                }
                
                bool usingInSitu = audiogram.GetInSituACCurve().HasData();
                if (usingInSitu != audiogram.UsingInSituCurves)
					audiogram.UsingInSituCurves = usingInSitu;
                
                XElement creationDateData = audiogramData.Element("CreationDate");
                if (creationDateData != null)
                {
                    DateTime creationDate = DateTime.MinValue;
                    DateTime.TryParse(creationDateData.Value, out creationDate);
                    audiogram.CreationDate = creationDate;
                }

                obsolete = audiogram;
            }
            catch(Exception)
            {}

            return obsolete;
        }

        /// <summary>
        /// Loads a <see cref="SysCurve"/> instance with the data contained in
        /// the <paramref name="element"/>.
        /// </summary>
        /// <param name="curve">Curve to populate with data.</param>
        /// <param name="element">Element containing data to load.</param>
        private static void LoadPoints(SysCurve curve, XElement element)
        {
            if (curve == null || element == null)
                return;

            foreach (XElement pointData in element.Elements("Point"))
            {
                XAttribute frequencyAttribute = pointData.Attribute("Frequency");
                XAttribute intensityAttribute = pointData.Attribute("Intensity");
                XAttribute maskingIntensityAttribute = pointData.Attribute("MaskingIntensity");
                XAttribute isMaskedAttribute = pointData.Attribute("IsMasked");
                XAttribute isNoResponseAttribute = pointData.Attribute("IsNoResponse");

                if (frequencyAttribute == null || intensityAttribute == null || maskingIntensityAttribute == null || isMaskedAttribute == null || isNoResponseAttribute == null)
                    continue;

                double frequency = XmlConvert.ToDouble(frequencyAttribute.Value);

                double intensity = double.NaN;
                if (!string.IsNullOrEmpty(intensityAttribute.Value))
                    intensity = XmlConvert.ToDouble(intensityAttribute.Value);

                double maskingIntensity = double.NaN;
                if (!string.IsNullOrEmpty(maskingIntensityAttribute.Value))
                    maskingIntensity = XmlConvert.ToDouble(maskingIntensityAttribute.Value);

                bool isMasked = false;
                if (!string.IsNullOrEmpty(isMaskedAttribute.Value))
                    isMasked = XmlConvert.ToBoolean(isMaskedAttribute.Value);

                bool isNoResponse = false;
                if (!string.IsNullOrEmpty(isNoResponseAttribute.Value))
                    isNoResponse = XmlConvert.ToBoolean(isNoResponseAttribute.Value);

                SysCurvePoint point = new SysCurvePoint(frequency, intensity)
                {
                    MaskingIntensity = maskingIntensity,
                    IsMasked = isMasked,
                    IsNoResponse = isNoResponse
                };


                curve.Pairs.Add(frequency, point);
            }
        }

        /// <summary>
        /// Sets the assigned curves of the <paramref name="audiograms"/> into the
        /// <see cref="CyveZo.Fuse.Domain.Session"/> instance, keeping the other curves unchanged.
        /// </summary>
        /// <param name="audiograms">A <see cref="Audiogram"/> List with the changed audiogram data.</param>
        public static void RefreshDomainAudiogramsOnAudiogramChanged(List<Audiogram> audiograms)
        {
            if (audiograms == null)
            {
                Session.Instance.ReInitializeAudiograms();
                return;
            }

            foreach (Audiogram audiogram in audiograms)
            {
                EarSide ear = audiogram.EarSide;
                if (Session.Instance.Audiograms[ear] == null)
                    continue;

                Audiogram newAudiogram = Session.Instance.Audiograms[ear].Clone() as Audiogram;
                if (newAudiogram == null)
                    continue;

                newAudiogram.CreationDate = audiogram.CreationDate;

                SysCurve conventionalACCurve = audiogram.GetConventionalACCurve();
                if (conventionalACCurve.AssignedFrequencies.Count > 0)
                    newAudiogram.SetConventionalACCurve(conventionalACCurve);

                // changed in situ curves switch the audiogram to in situ
                SysCurve inSituACCurve = audiogram.GetInSituACCurve();
                if (inSituACCurve.AssignedFrequencies.Count > 0)
                {
                    newAudiogram.UsingInSituCurves = true;
                    newAudiogram.SetInSituACCurve(inSituACCurve);
                }

                // bone conduction
                if (audiogram.BoneConduction.AssignedFrequencies.Count > 0)
                    newAudiogram.BoneConduction = audiogram.BoneConduction;

                // MCL
                if (audiogram.MostComfortable.AssignedFrequencies.Count > 0)
                    newAudiogram.MostComfortable = audiogram.MostComfortable;

                // Conventional UCL / LDL
                SysCurve conventionalLDLCurve = audiogram.GetConventionalLDLCurve();
                if (conventionalLDLCurve.AssignedFrequencies.Count > 0)
                    newAudiogram.SetConventionalLDLCurve(conventionalLDLCurve);

                // InSitu UCL / LDL
                SysCurve inSituLDLCurve = audiogram.GetInSituLDLCurve();
                if (inSituLDLCurve.AssignedFrequencies.Count > 0)
                    newAudiogram.SetInSituLDLCurve(inSituLDLCurve);

                newAudiogram.UsingHostAudiogram = newAudiogram.HasConventionalData();
                newAudiogram.IsHostDirty = false;

                Session.Instance.Audiograms.Add(ear, newAudiogram);
            }
        } // RefreshDomainAudiogramsOnAudiogramChanged

        #region Delegate events

        public delegate void ModuleEventHandler();

        public delegate void ModuleLanguageEventHandler(ModuleLanguageEventArgs args);
        public delegate void ModuleSessionEventHandler(ModuleSessionEventArgs args);
        public delegate void ModuleSessionIDEventHandler(ModuleSessionIDEventArgs args);
        public delegate void ModuleActionEventHandler(ModuleActionEventArgs args);
        public delegate void ModuleActionIDEventHandler(ModuleActionIDEventArgs args);
        public delegate void ModuleActionSessionEventHandler(ModuleActionSessionEventArgs args);
        public delegate void ModuleActionSessionIDEventHandler(ModuleActionSessionIDEventArgs args);
        public delegate void ModuleEtonaDescriptionEventHandler(ModuleEtonaDescriptionEventArgs args);
        public delegate void ModuleCloseEventHandler(ModuleCloseEventArgs args);

        #endregion

        #region Event argument classes

        public class ModuleActionSessionEventArgs : EventArgs
        {
            public long SessionIndex { get { return _SessionIndex; } }
            public long ActionIndex { get { return _ActionIndex; } }
            private long _SessionIndex = -1;
            private long _ActionIndex = -1;
            // constructor
            public ModuleActionSessionEventArgs(long SessionIndex, long ActionIndex)  // constructor
            {
                this._SessionIndex = SessionIndex;
                this._ActionIndex = ActionIndex;
            }
        }

        public class ModuleActionSessionIDEventArgs : EventArgs
        {
            public long SessionIndex { get { return _SessionIndex; } }
            public long SessionID { get { return _SessionID; } }
            public long ActionIndex { get { return _ActionIndex; } }
            public long ActionID { get { return _ActionID; } }
            private long _SessionIndex = -1;
            private long _SessionID = -1;
            private long _ActionIndex = -1;
            private long _ActionID = -1;
            // constructor
            public ModuleActionSessionIDEventArgs(long SessionIndex, long SessionID, long ActionIndex, long ActionID)  // constructor
            {
                this._SessionIndex = SessionIndex;
                this._SessionID = SessionID;
                this._ActionIndex = ActionIndex;
                this._ActionID = ActionID;
            }

        }

        public class ModuleEtonaDescriptionEventArgs : EventArgs
        {
            public string Description { get { return _Description; } }
            private string _Description = String.Empty;
            // constructor
            public ModuleEtonaDescriptionEventArgs(string Description)  // constructor
            {
                this._Description = Description;
            }
        }

        public class ModuleLanguageEventArgs : EventArgs
        {
            public long langID { get { return _langID; } }
            private long _langID = -1;
            // constructor
            public ModuleLanguageEventArgs(long langID)  // constructor
            {
                this._langID = langID;
            }

        }


        public class ModuleCloseEventArgs : EventArgs
        {
            public long result { get { return _result; } }
            public long UserInformed { get { return _UserInformed; } }
            private long _result = -1;
            private long _UserInformed = -1;
            // constructor
            public ModuleCloseEventArgs(int result, long UserInformed)  // constructor
            {
                this._result = result;
                this._UserInformed = UserInformed;
            }

        }

        public class ModuleSessionEventArgs : EventArgs
        {
            public long SessionIndex { get { return _SessionIndex; } }
            private long _SessionIndex = -1;
            // constructor
            public ModuleSessionEventArgs(long SessionIndex)  // constructor
            {
                this._SessionIndex = SessionIndex;
            }

        }

        public class ModuleSessionIDEventArgs : EventArgs
        {
            public long SessionIndex { get { return _SessionIndex; } }
            public long SessionID { get { return _SessionID; } }
            private long _SessionIndex = -1;
            private long _SessionID = -1;
            // constructor
            public ModuleSessionIDEventArgs(long SessionIndex, long SessionID)  // constructor
            {
                this._SessionIndex = SessionIndex;
                this._SessionID = SessionID;
            }

        }

        public class ModuleActionEventArgs : EventArgs
        {
            public long ActionIndex { get { return _ActionIndex; } }
            private long _ActionIndex = -1;
            // constructor
            public ModuleActionEventArgs(long ActionIndex)  // constructor
            {
                this._ActionIndex = ActionIndex;
            }

        }

        public class ModuleActionIDEventArgs : EventArgs
        {
            public long ActionIndex { get { return _ActionIndex; } }
            public long ActionID { get { return _ActionID; } }
            private long _ActionIndex = -1;
            private long _ActionID = -1;
            // constructor
            public ModuleActionIDEventArgs(long ActionIndex, long ActionID)  // constructor
            {
                this._ActionIndex = ActionIndex;
                this._ActionID = ActionID;
            }
        }

        #endregion
    }
}
