/*
 * Keeps one decoded copy of an instrument's fitting-software layout item per ear and converts it
 * between raw bytes and typed fields. Bytes come in through either Read overload or a zero-filled
 * InitializeNewStorage buffer. They are wrapped in an AlgoInfoSpaceStorage, whose Initialize picks
 * one of three packed struct layouts from the leading Version word, and stored in _Repository
 * under the ear side, replacing any earlier entry. Callers then get and set values by feature-id
 * strings: common fields, or per-program slots addressed by a 1-based program index. Write copies
 * the common block into the active layout, re-marshals it and hands the bytes back to the
 * instrument. Curve data such as audiograms and targets use a fixed 37-byte encoding with a signed
 * byte scale for decibel values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Numeric;
using MojLogger = CyveZo.Fuse.Support.Logger;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// This Class provides a view into the Fitting Software data and audiograms that has been read or
    /// is about to be written from the layout item section of the instrument infospace.
    /// </summary>
    public static class AlgoInfoSpace
    {
        #region Constants

        /// <summary>
        /// For now we will utilize single byte bytes for storing the data
        /// This might later be changed as needed.  The overall data structure
        /// has been well prepared for we can support larger data placeholders.
        /// </summary>
        internal const short DataStructureVersionCurrent = 0x0201;
        /// <summary>
        /// Initialize selects the FittingSoftwareDataItemPP1 layout for this Version word.
        /// DataStructureVersionCurrent or 0 selects the current layout, and any other value falls
        /// back to the P1 layout instead of being rejected.
        /// </summary>
        internal const short DataStructureVersionPP1 = 0x0200;
        /// <summary>
        /// Pivot of the decibel byte scale. DecibelToByte clamps values to -20..235 (235 - 255 =
        /// -20) and stores a negative value as 235 minus it, so -10 becomes 245. DecibelFromByte
        /// turns any byte above 235 back into 235 minus the byte. Both read this mutable static at
        /// call time, so changing it reinterprets bytes already stored.
        /// </summary>
        internal static short MAXBYTEVALUE = 235;
        internal static int ActualProgramCount = 3; 
        /// <summary>
        /// Number of EnvironmentId slots that ReadProgramCount scans. Every layout's EnvironmentId
        /// array has SizeConst 8, so this value must not exceed 8 or the scan indexes past the
        /// array.
        /// </summary>
        internal static int AllProgramCount = 8;
        /// <summary>
        /// Slots at this index and above are counted as accessory programs by ReadProgramCount, and
        /// slots below it as actual programs. With the 8-slot scan that is slots 4..7 versus 0..3.
        /// </summary>
        internal static int AccessoryProgramStartIndex = 4;

        /// <summary>
        /// default frequencies
        /// </summary>
        internal static short[] DefaultFrequencies = new short[]
        {
            125,
            250,
            500,
            750,
            1000,
            1500,
            2000,
            3000,
            4000,
            6000,
            8000
        };


        #endregion

       #region Member Variables

       /// <summary>
       /// Structure to hold the instrument information holds the overall storage for 
       /// the algo speciific infospace
       /// </summary>
       private static Dictionary<EarSide, AlgoInfoSpaceStorage> _Repository = null;


       #endregion 

       #region Static Class methods

       /// <summary>
       /// Initializes the <see cref="AlgoInfoSpace"/> class.
       /// </summary>
       static AlgoInfoSpace()
       {
           // The dictionary is created once per process and shared by every Read,
           // InitializeNewStorage, Write and GetStorage call. It is keyed by EarSide, with at most
           // one storage per side.
           _Repository = new Dictionary<EarSide, AlgoInfoSpaceStorage>();
       }

       #endregion 

       #region Public API Methods

       /// <summary>
       /// Reads the specified instrument.
       /// </summary>
       /// <param name="instrument">The instrument.</param>
       public static void Read(IRatatoskProduct instrument)
       {
           // A null instrument is ignored and the repository is left as it is.
           if (instrument == null)
               return;

           // Exceptions from the device calls, the decoding or the dictionary are handed to
           // ExceptionHandler.HandleException. The repository keeps its earlier entry unless the
           // new one had already been added.
           try
           {
               // The instrument reports its own side, and that side becomes the repository key.
               EarSide side = instrument.GetSide();

               // The layout item is read from the device first. The bytes fetched on the next line
               // are then decoded into the new storage.
               instrument.ReadAlgoInfoSpaceLayoutItem();
               byte[] itemData = instrument.GetAlgoInfoSpaceData();
               // When no bytes come back, the existing entry for this side, if any, stays in place
               // rather than being cleared.
               if (itemData != null)
               {
                   // The constructor decodes the bytes straight away and chooses the layout from
                   // the Version word, so the storage holds typed structs rather than the raw
                   // array.
                   AlgoInfoSpaceStorage algoInfospaceStorage = new AlgoInfoSpaceStorage(side, itemData);
                   // Remove then Add replaces an older storage for the same side. References
                   // obtained earlier from GetStorage keep pointing at the old object, which is no
                   // longer registered, so later edits through them never reach Write.
                   if (_Repository.ContainsKey(side))
                       _Repository.Remove(side);
                   _Repository.Add(side, algoInfospaceStorage);
               }
           }
           catch (Exception exception)
           {
               ExceptionHandler.HandleException(exception);
           }
       }

       /// <summary>
       /// Counts one ear's programs whose EnvironmentId is positive, split into actual (slots 0..3)
       /// and accessory (slots 4..7). Both outputs are zeroed first, so they stay zero for
       /// BOTH_EARS, NO_EARS or a side with no stored data. Example: EnvironmentId {5, 7, 0, 0, 9,
       /// 0, 0, 0} gives actual 2 and accessory 1.
       /// </summary>
       public static void ReadProgramCount(EarSide side, ref int actualProgramCount, ref int accessoryProgramCount)
       {
           actualProgramCount = 0;
           accessoryProgramCount = 0;

           // Only a single ear can own storage, so the combined and empty side values are turned
           // away before the lookup.
           if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
           {
               // Null comes back when neither Read nor InitializeNewStorage has registered storage
               // for this side.
               AlgoInfoSpaceStorage infoSpaceStorage = AlgoInfoSpace.GetStorage(side);
               if (infoSpaceStorage != null)
               {
                   // The storage adds to the counters it is given, which is why they were reset
                   // above.
                   infoSpaceStorage.ReadProgramCount(ref actualProgramCount, ref accessoryProgramCount);
               }
           }
       }

       /// <summary>
       /// Writes the specified instrument.
       /// </summary>
       /// <param name="instrument">The instrument.</param>
       public static void Write(IRatatoskProduct instrument)
       {
           // A null instrument returns before the time study starts, so neither a start nor an end
           // entry is logged.
           if (instrument == null)
               return;

           try
           {
               // This start entry is paired with the end entry in the finally block. That block
               // also runs on the early return when no storage exists and after an exception has
               // been handled.
               MojLogger.LogTimeStudyStart("AlgoInfoSpaceWrite");

               EarSide earSide = instrument.GetSide();
               AlgoInfoSpaceStorage storage = null;

               // Only storage already created by Read or InitializeNewStorage can be written. With
               // no entry for this side nothing is sent to the instrument.
               if (_Repository.ContainsKey(earSide))
                   storage = _Repository[earSide];

               if (storage == null)
                   return;
               // GetRawData copies the common block into the active layout before marshalling. A
               // marshalling failure yields an empty array, not null, and an empty array still
               // passes the null check below.
               byte[] rawdata = storage.GetRawData();
               if (rawdata != null)
               {
                   // The bytes are handed to the instrument before the layout item write is
                   // requested, so the write uses the data just set.
                   instrument.SetAlgoInfoSpaceData(rawdata);
                   instrument.WriteAlgoInfoSpaceLayoutItem();
               }
           }
           catch (Exception exception)
           {
               // Failures from GetRawData or the instrument calls are passed to
               // ExceptionHandler.HandleException; the repository entry itself is not changed by
               // Write.
               ExceptionHandler.HandleException(exception);
           }
           finally
           {
               // The finally block guarantees the end entry for every path that passed the start
               // call, including the early return inside the try.
               MojLogger.LogTimeStudyEnd("AlgoInfoSpaceWrite", "Fitting Software DataItem Layout Write");
           }
       }

       /// <summary>
       /// Reads the specified side.
       /// </summary>
       /// <param name="side">The side.</param>
       public static void Read(EarSide side)
       {
           // Same replacement rules as the instrument overload, but the bytes come from
           // FittingSoftwareDataItemInfoSpaceHandler for the given side. The side is not checked
           // against BOTH_EARS or NO_EARS here.
           try
           {
               byte[] itemData = FittingSoftwareDataItemInfoSpaceHandler.ReadInfoSpaceData(side);
               // Null data leaves any existing entry for this side untouched.
               if (itemData != null)
               {

                   // The bytes are decoded immediately, with the layout chosen from their Version
                   // word as in the instrument overload.
                   AlgoInfoSpaceStorage algoInfoSpaceStorage = new AlgoInfoSpaceStorage(side, itemData);
                   if (_Repository.ContainsKey(side))
                       _Repository.Remove(side);
                   _Repository.Add(side, algoInfoSpaceStorage);
               }
           }
           catch (Exception exception)
           {
               // Exceptions from the handler read or from decoding are passed to
               // ExceptionHandler.HandleException.
               ExceptionHandler.HandleException(exception);
           }
       }

       /// <summary>
       /// Replaces the side's storage with one decoded from 4096 zero bytes. The zero Version word
       /// makes Initialize select the current layout and stamp DataStructureVersionCurrent into the
       /// common block. A later Write therefore emits a current-version item with every other field
       /// zero. BOTH_EARS and NO_EARS are ignored.
       /// </summary>
       public static void InitializeNewStorage(EarSide side)
       {
           if (side != EarSide.NO_EARS && side != EarSide.BOTH_EARS)
           {
               // generate a big enough blank byte buffer to store all the data
               byte[] itemData = new byte[4096];
               // 4096 bytes is more than the marshalled size of any of the layout structs, so the
               // Marshal.Copy calls in the decoders have enough input to fill them.
               AlgoInfoSpaceStorage algoInfoSpaceStorage = new AlgoInfoSpaceStorage(side, itemData);
               // Any earlier storage for the side is discarded, together with edits made to it
               // that were never written.
               if (_Repository.ContainsKey(side))
               {
                   _Repository.Remove(side);
               }

               _Repository.Add(side, algoInfoSpaceStorage);
           }
       }

       /// <summary>
       /// Returns the registered storage for a side, or null when none has been read or
       /// initialized. All of the static getters and setters go through here, so for a side without
       /// storage they do nothing or return null.
       /// </summary>
       internal static AlgoInfoSpaceStorage GetStorage(EarSide side)
       {
           AlgoInfoSpaceStorage algoInfoSpaceStorage = null;
           // Any exception during the lookup is passed to ExceptionHandler.HandleException, and
           // null is returned.
           try
           {
               if (side != EarSide.NO_EARS || side != EarSide.BOTH_EARS)
               {
                   if (_Repository.ContainsKey(side))
                   {
                       algoInfoSpaceStorage = _Repository[side];
                   }
               }
           }
           catch (Exception exception)
           {
               ExceptionHandler.HandleException(exception);
           }
           // Stays null when the side has no entry or the lookup failed.
           return algoInfoSpaceStorage;
       }

       /// <summary>
       /// Sets the fitting soft ware data item.
       /// </summary>
       /// <param name="side">The side.</param>
       /// <param name="featureId">The feature id.</param>
       /// <param name="value">The value.</param>
       public static void SetFittingSoftWareDataItem(EarSide side, string featureId, object value)
       {
           // Only common (non-program) fields are set here. The storage's switch maps the feature
           // id to a field, and an unknown id is ignored.
           AlgoInfoSpaceStorage algoInfoSpaceStorage = GetStorage(side);
           // A null value is dropped here before it reaches the storage, where string fields would
           // call value.ToString() on it.
           if (algoInfoSpaceStorage == null || value == null)
               return;

           algoInfoSpaceStorage.SetFittingSoftWareDataItem(featureId, value);
       }

       /// <summary>
       /// Gets the fitting soft ware data item.
       /// </summary>
       /// <param name="side">The side.</param>
       /// <param name="featureId">The feature id.</param>
       /// <returns></returns>
       public static object GetFittingSoftWareDataItem(EarSide side, string featureId)
       {
           // The result is the boxed field value for a common feature id, or null when the side
           // has no storage or the id is unknown. Numeric fields come back as Int16, the reset
           // date as a long tick count and audiograms as Curve[].
           object value = null;
           AlgoInfoSpaceStorage algoInfoSpaceStorage = GetStorage(side);
           if (algoInfoSpaceStorage == null)
               return value;
           value = algoInfoSpaceStorage.GetFittingSoftWareDataItem(featureId);
           return value;
       }

       /// <summary>
       /// Per-program read. ProgramIndex is 1-based and becomes a 0-based slot inside the storage,
       /// so program 1 reads slot 0. Values outside 1..8 make the array access throw, and this
       /// wrapper does not catch it.
       /// </summary>
       public static object GetFittingSoftWareDataItem(EarSide side, string featureId, int ProgramIndex)
       {
           object value = null;
           AlgoInfoSpaceStorage algoInfoSpaceStorage = GetStorage(side);
           if (algoInfoSpaceStorage == null)
               return value;
           value = algoInfoSpaceStorage.GetFittingSoftWareDataItem(featureId, ProgramIndex);
           return value;
       }

       /// <summary>
       /// Per-program write. Unlike the common setter it does not reject a null value, which
       /// reaches the storage as given. For a curve field, value as Curve[] is then null and the
       /// program's slot is cleared to the empty encoding.
       /// </summary>
       public static void SetFittingSoftWareDataItem(EarSide side, string featureId, object value, int ProgramIndex)
       {
           AlgoInfoSpaceStorage algoInfoSpaceStorage = GetStorage(side);
           if (algoInfoSpaceStorage == null)
               return;
           algoInfoSpaceStorage.SetFittingSoftWareDataItem(featureId, ProgramIndex, value);
       }

       #endregion

       #region Curves

       /// <summary>
       /// Decodes the curve slot of a 0-based program from a 296-byte per-program curve array.
       /// Example: programIndex 2 starts at byte 2 × 37 = 74 and uses bytes 74..110.
       /// </summary>
       public static Curve[] GetCurvesFromByteArrayProgramIndex(byte[] dataItem, int programIndex)
       {
           int index = programIndex * AlgoInfoSpace.Sizes.CurvesLength;
           return CurvesFromByteArray(dataItem, index);
       }

       /// <summary>
       /// Encodes curves into one of the four common audiogram fields, replacing the field's array
       /// with a new 37-byte one. An unknown property name or missing storage changes nothing. A
       /// null element in curves makes CurvesToByteArray throw, and this method does not catch it.
       /// </summary>
       public static void SetAudiogram(EarSide side, string propertyName, Curve[] curves)
       {
           AlgoInfoSpaceStorage storage = GetStorage(side);
           if (storage == null)
               return;

           switch (propertyName)
           {
               case "FittingSoftwareData.AudiogramThr":
                   // Assigning through storage.DataItemCommon changes the stored struct in place,
                   // because DataItemCommon is a field of a class instance and not a property
                   // returning a copy.
                   storage.DataItemCommon.AudiogramThr = CurvesToByteArray(curves);
                   break;
               case "FittingSoftwareData.AudiogramBCL":
                   storage.DataItemCommon.AudiogramBCL = CurvesToByteArray(curves);
                   break;
               case "FittingSoftwareData.AudiogramLDL":
                   storage.DataItemCommon.AudiogramLDL = CurvesToByteArray(curves);
                   break;
               case "FittingSoftwareData.AudiogramMCL":
                   storage.DataItemCommon.AudiogramMCL = CurvesToByteArray(curves);
                   break;
           }
       }

       /// <summary>
       /// Gets the audiogram.
       /// </summary>
       /// <returns></returns>
       public static Curve[] GetAudiogram(EarSide side, string propertyName)
       {
           // Decodes one of the four common audiogram fields. Missing storage, an unknown name or
           // any exception during decoding yields null. An empty name is raised as an exception
           // and handled like any other, so it also yields null.
           AlgoInfoSpaceStorage storage = GetStorage(side);
           Curve[] selectedCurves = null;

           if (storage == null)
               return selectedCurves;

           try
           {
               if (string.IsNullOrEmpty(propertyName))
                   throw new Exception("Property Name is Empty-- Please pass a Proper JALLERIX.Audiogram Property Name");

               switch (propertyName)
               {
                   case "FittingSoftwareData.AudiogramThr":
                       // CurvesFromByteArray starts at index 0, because each audiogram field holds
                       // exactly one 37-byte slot.
                       selectedCurves = CurvesFromByteArray(storage.DataItemCommon.AudiogramThr);
                       break;
                   case "FittingSoftwareData.AudiogramBCL":
                       selectedCurves = CurvesFromByteArray(storage.DataItemCommon.AudiogramBCL);
                       break;
                   case "FittingSoftwareData.AudiogramLDL":
                       selectedCurves = CurvesFromByteArray(storage.DataItemCommon.AudiogramLDL);
                       break;
                   case "FittingSoftwareData.AudiogramMCL":
                       selectedCurves = CurvesFromByteArray(storage.DataItemCommon.AudiogramMCL);
                       break;
               }
           }
           catch (Exception exception)
           {
               // This also catches exceptions from decoding, such as those from an audiogram array
               // that was never decoded and is still null.
               ExceptionHandler.HandleException(exception);
               return null;
           }
           return selectedCurves;
       }

       #endregion

        #region Internal Helper Methods

        /// <summary>
        /// Sets the values of an array into byte array
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="values">The values.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="valueCount">The value count.</param>
        private static void SetArrayValues(ref byte[] array, byte[] values, int startIndex, int valueCount)
        {
            // Copies valueCount bytes from the start of values into array at startIndex. Callers
            // pass Sizes.CurvesLength together with the output of CurvesToByteArray, which is
            // exactly that long. With startIndex = slot × 37, slots 0..7 stay inside the 296-byte
            // per-program arrays.
            for (int i = 0; i < valueCount; i++)
            {
                array[i + startIndex] = values[i];
            }
        }

        /// <summary>
        /// Returns the byte array representation of the data item
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The byte[].
        /// </returns>
        public static byte[] ToByteArray(this FittingSoftwareDataItem data)
        {
            // Marshals the struct into a byte array of its packed unmanaged size. It allocates
            // that many bytes of native memory, lays the struct out there, copies them back into
            // the managed array, and frees the native block in finally even when marshalling
            // throws. On failure the exception is handled and an empty array is returned.
            byte[] rdata = new byte[0];
            try
            {
                // Marshal.SizeOf gives the size of the unmanaged layout. With Pack = 1 and fixed
                // SizeConst arrays and strings, that is the byte count GetRawData hands to Write.
                int datasize = Marshal.SizeOf(data);
                byte[] arr = new byte[datasize];
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    // StructureToPtr writes the ByValArray and ByValTStr fields inline at their
                    // SizeConst widths, so the output follows the field order exactly.
                    Marshal.StructureToPtr(data, ptr, true);
                    Marshal.Copy(ptr, arr, 0, datasize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
                // rdata is replaced only after a complete copy, so a failure never returns a
                // half-filled array.
                rdata = arr;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return rdata;
        }

        /// <summary>
        /// Returns the byte array representation of the data item
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The byte[].
        /// </returns>
        public static byte[] ToByteArray(this FittingSoftwareDataItemP1 data)
        {
            // Same marshalling steps as the FittingSoftwareDataItem overload, sized for the
            // shorter P1 layout.
            byte[] rdata = new byte[0];
            try
            {
                int datasize = Marshal.SizeOf(data);
                byte[] arr = new byte[datasize];
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    Marshal.StructureToPtr(data, ptr, true);
                    Marshal.Copy(ptr, arr, 0, datasize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
                rdata = arr;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return rdata;
        }


        /// <summary>
        /// Returns the byte array representation of the data item
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The byte[].
        /// </returns>
        public static byte[] ToByteArray(this FittingSoftwareDataItemPP1 data)
        {
            // Same marshalling steps, sized for the PP1 layout, which adds the instrument fields
            // and ProgramMisc but not the fields unique to the current layout.
            byte[] rdata = new byte[0];
            try
            {
                int datasize = Marshal.SizeOf(data);
                byte[] arr = new byte[datasize];
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    Marshal.StructureToPtr(data, ptr, true);
                    Marshal.Copy(ptr, arr, 0, datasize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
                rdata = arr;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return rdata;
        }

        /// <summary>
        /// Returns the byte array representation of the data item
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The byte[].
        /// </returns>
        public static byte[] ToByteArray(this FittingSoftWareCommon data)
        {
            // Marshals the common block on its own, with the same steps and the same empty-array
            // result on failure.
            byte[] rdata = new byte[0];
            try
            {
                int datasize = Marshal.SizeOf(data);
                byte[] arr = new byte[datasize];
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    Marshal.StructureToPtr(data, ptr, true);
                    Marshal.Copy(ptr, arr, 0, datasize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
                rdata = arr;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return rdata;
        }

        /// <summary>
        /// Creates the data item from its byte array representation
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The data item.
        /// </returns>
        private static FittingSoftwareDataItemP1 ToFittingSoftWareDataItemP1(this byte[] data)
        {
            // Reverses ToByteArray: the first SizeOf bytes of data are copied to native memory and
            // marshalled into a new struct. Data shorter than that size makes Marshal.Copy throw.
            // The exception is handled and the default struct is returned, whose arrays and
            // strings are null.
            FittingSoftwareDataItemP1 temp = new FittingSoftwareDataItemP1();
            try
            {
                int datasize = Marshal.SizeOf(typeof(FittingSoftwareDataItemP1));
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    // Only the leading bytes are read, so a buffer longer than the struct is
                    // accepted. That is what lets Initialize decode the same buffer first as the
                    // common block and then as a full layout.
                    Marshal.Copy(data, 0, ptr, datasize);
                    // PtrToStructure allocates new managed arrays of SizeConst length for each
                    // ByValArray field, so the result does not share memory with data.
                    temp = (FittingSoftwareDataItemP1)Marshal.PtrToStructure(ptr, typeof(FittingSoftwareDataItemP1));
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return temp;
        }

        /// <summary>
        /// Creates the data item from its byte array representation
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The data item.
        /// </returns>
        private static FittingSoftwareDataItemPP1 ToFittingSoftWareDataItemPP1(this byte[] data)
        {
            // PP1 decoder, with the same prefix reading and the same default-on-failure behaviour
            // as the P1 decoder.
            FittingSoftwareDataItemPP1 temp = new FittingSoftwareDataItemPP1();
            try
            {
                int datasize = Marshal.SizeOf(typeof(FittingSoftwareDataItemPP1));
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    Marshal.Copy(data, 0, ptr, datasize);
                    temp = (FittingSoftwareDataItemPP1)Marshal.PtrToStructure(ptr, typeof(FittingSoftwareDataItemPP1));
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return temp;
        }

        /// <summary>
        /// Creates the common data from its byte array representation
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The common data.
        /// </returns>
        private static FittingSoftWareCommon ToFittingSoftWareCommon(this byte[] data)
        {
            // Decodes only the common block, which every layout struct starts with as its Core
            // field. This works on a buffer of any of the three layouts and exposes its Version
            // word. A failed decode returns a default block whose Version is 0.
            FittingSoftWareCommon temp = new FittingSoftWareCommon();
            try
            {
                int datasize = Marshal.SizeOf(typeof(FittingSoftWareCommon));
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    Marshal.Copy(data, 0, ptr, datasize);
                    temp = (FittingSoftWareCommon)Marshal.PtrToStructure(ptr, typeof(FittingSoftWareCommon));
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return temp;
        }

        /// <summary>
        /// Creates the data item from its byte array representation
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The data item.
        /// </returns>
        private static FittingSoftwareDataItem ToFittingSoftwareDataItem(this byte[] data)
        {
            // Decoder for the current layout, with the same failure behaviour as the other
            // decoders.
            FittingSoftwareDataItem temp = new FittingSoftwareDataItem();
            try
            {
                int datasize = Marshal.SizeOf(typeof(FittingSoftwareDataItem));
                IntPtr ptr = Marshal.AllocHGlobal(datasize);
                try
                {
                    Marshal.Copy(data, 0, ptr, datasize);
                    temp = (FittingSoftwareDataItem)Marshal.PtrToStructure(ptr, typeof(FittingSoftwareDataItem));
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return temp;
        }

        /// <summary>
        /// Creates an array of curves from array of bytes containing the curve  data in
        /// it in the format: [NbrOfAudiograms]{[NbrOfFrequencies][Audiogram1FQ1][Audiogram1FQ2] etc..}
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Curve[] CurvesFromByteArray(byte[] data, int index = 0)
        {
            // An empty buffer decodes to null, the same result as a slot whose curve count is
            // zero.
            if (data.GetLength(0) == 0)
            {
                return null;
            }

            // startIndex is kept because each curve sits in a fixed 12-byte sub-slot measured from
            // it, whatever number of values the curve holds.
            int startIndex = index;
            // The first byte of the slot is the number of curves. After it, index points at the
            // first curve's length byte.
            int curvecount = data[index++];
            // A count of zero marks an empty slot, such as one written by CurvesToByteArray with
            // no curves, or bytes that were never written.
            if (curvecount == 0)
            {
                return null;
            }

            List<Curve> curves = null;
            try
            {
                // More than Sizes.NumberOfCurves (3) curves cannot fit a 37-byte slot, so such a
                // count is rejected. The exception is handled below and null is returned.
                if (curvecount > Sizes.NumberOfCurves || curvecount < 0)
                {
                    throw new Exception("Wrong number of curves stored in layout item.");
                }

                curves = new List<Curve>();

                for (int c = 0; c < curvecount; c++)
                {
                    // Each curve starts with the number of values it holds.
                    int nbf = data[index++];
                    // The count is capped at the 11 entries of DefaultFrequencies, so a corrupt
                    // length cannot read past its sub-slot or past the frequency table.
                    if (nbf > Sizes.NumberOfCurveFrequecies)
                    {
                        nbf = Sizes.NumberOfCurveFrequecies;
                    }
                    // The SortedList keeps values ordered by frequency for the Curve constructor.
                    // DefaultFrequencies has no duplicates, so Add never meets an existing key.
                    SortedList<double, double> valueList = new SortedList<double, double>();
                    for (int f = 0; f < nbf; f++)
                    {
                        // The f-th stored byte belongs to the f-th default frequency (125, 250,
                        // 500 and so on), so a curve with n values covers the n lowest default
                        // frequencies. Each byte passes through DecibelFromByte, so 245 becomes
                        // -10.
                        valueList.Add(DefaultFrequencies[f], DecibelFromByte(data[index++]));
                    }
                    curves.Add(new Curve(valueList));
                    // Jumps to the next fixed sub-slot instead of continuing after the values just
                    // read. Example with startIndex 0: curve 0 occupies bytes 1..12, curve 1
                    // starts at 0 + 1 × 12 + 1 = 13 and curve 2 at 25, ending at byte 36 of the
                    // 37-byte slot.
                    index = startIndex + (c + 1) * (Sizes.NumberOfCurveFrequecies + 1) + 1;
                }
            }
            catch (Exception exc)
            {
                // Any exception inside the loop, including indexing past the end of data, is
                // handled and the whole slot decodes to null. A partial curve array is never
                // returned.
                ExceptionHandler.HandleException(exc);
                return null;
            }

            return curves.ToArray();
        }

        /// <summary>
        /// Creates a the byte array representation of the curves suitable to be stored in the byte array
        /// data structures in the layout item
        /// </summary>
        /// <param name="curves">The curves.</param>
        /// <returns></returns>
        public static byte[] CurvesToByteArray(Curve[] curves)
        {
            int curvecount = 0;
            // The result is Sizes.CurvesLength (37) bytes, zero-filled by allocation. That matches
            // both the SizeConst of the audiogram fields and the width of a per-program slot.
            byte[] data = new byte[AlgoInfoSpace.Sizes.CurvesLength];
            // A null array is treated like an empty one and produces the all-zero slot.
            if (curves != null)
                curvecount = curves.GetLength(0);
           
            if (curvecount > 0)
            {
                // Every curve is checked before any byte is written, so a null element throws from
                // this method without producing partial output.
                foreach (Curve curve in curves)
                {
                    if (curve == null)
                    {
                        throw new Exception("Invalid curve data supplied. One of the curves was not set to an instance of an object.");
                    }
                }

                int index = 0;
                // Byte 0 is the curve count. Callers must pass at most three curves, since 1 + 3 ×
                // 12 = 37 bytes fills the buffer.
                data[index++] = (byte) curvecount;

                for (int c = 0; c < curvecount; c++)
                {
                    int n = 0;
                    // The length byte is reserved now and filled after the values, once the number
                    // of values written is known.
                    int nindex = index++; // index of the length field

                    // The last entry of the curve's Frequencies list is used as the cutoff for
                    // which default frequencies are stored.
                    int maxfq = (int) curves[c].Frequencies[curves[c].Frequencies.Count - 1];
                    // All 11 default frequencies are visited, so every curve takes exactly 12
                    // bytes (length plus 11 values). That is the fixed sub-slot stride
                    // CurvesFromByteArray expects.
                    foreach (int f in DefaultFrequencies)
                    {
                        if (f <= maxfq)
                        {
                            // The curve is read at the default frequency through its indexer,
                            // converted to int, then clamped and encoded by DecibelToByte.
                            data[index++] = DecibelToByte((int) curves[c][f]);
                            n++;
                        }
                        else
                        {
                            // Frequencies above the cutoff are written as zero padding and are not
                            // counted. Example: a curve ending at 4000 stores 9 values (125
                            // through 4000) plus two zero bytes, with length byte 9.
                            data[index++] = 0;
                        }
                    }

                    // The reader uses this count to know how many leading values are real, so the
                    // padding zeros are not read back as values of 0.
                    data[nindex] = (byte)n;  // assign the number of frequencies  that we put in
                }
            }
            else
            {
                // The array is already zero from allocation. The loop leaves the empty-slot
                // encoding, count byte 0 and no curves, in place.
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    data[i] = 0;
                }
            }
            
            return data;
        }

        /// <summary>
        /// Converts a stored byte to its decibel value
        /// </summary>
        /// <param name="value">
        /// The stored byte.
        /// </param>
        /// <returns>
        /// The decibel value.
        /// </returns>
        private static int DecibelFromByte(byte value)
        {
            // Bytes 0..235 are the value itself. Bytes 236..255 map to -1..-20 as 235 minus the
            // byte, for example 255 becomes -20.
            int val = value;
            if (val > AlgoInfoSpace.MAXBYTEVALUE)
            {
                val = AlgoInfoSpace.MAXBYTEVALUE - value;
            }
            return val;
        }

        /// <summary>
        /// Converts a decibel value to its stored byte
        /// </summary>
        /// <param name="value">
        /// The decibel value.
        /// </param>
        /// <returns>
        /// The stored byte.
        /// </returns>
        private static byte DecibelToByte(int value)
        {
            int val = value;
            // Values below -20 (235 - 255) are raised to -20 and values above 235 lowered to 235,
            // so every result fits in one byte without wrapping.
            if (value < AlgoInfoSpace.MAXBYTEVALUE - 255)
            {
                val = AlgoInfoSpace.MAXBYTEVALUE - 255;
            }
            else if (value > AlgoInfoSpace.MAXBYTEVALUE)
            {
                val = AlgoInfoSpace.MAXBYTEVALUE;
            }
            if (val < 0)
            {
                // A negative value is stored as 235 minus it: -1 becomes 236 and -20 becomes 255.
                // DecibelFromByte turns these back into -1 and -20.
                return (byte)(AlgoInfoSpace.MAXBYTEVALUE - val);
            }
            // Values from 0 to 235 are stored unchanged, for example 60 stays 60.
            return (byte)val;
        }

        /// <summary>
        /// Encodes a flag as 1 or 0 for per-program byte arrays such as IsAutorelated and
        /// SatisfyEnabled.
        /// </summary>
        private static byte BoolToByte(bool val)
        {
            return (byte) (val ? 1 : 0);
        }

        /// <summary>
        /// Any nonzero stored byte reads as true, not only 1.
        /// </summary>
        private static bool BoolFromByte(byte val)
        {
            if (val == 0)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region Internal Classes

    /// <summary>
    /// Data Sizes as needed for the layout infospace to accommodate 
    /// binary support to store the bytes on
    /// </summary>
    internal static class Sizes
    {
        /// <summary>
        /// Taken from AlgoInfoSpace.DefaultFrequencies, so it is 11. C# runs these static
        /// initializers in textual order, so each field has to stay below the fields it is computed
        /// from, or it would read 0 for them.
        /// </summary>
        internal static int NumberOfCurveFrequecies = AlgoInfoSpace.DefaultFrequencies.GetLength(0);
        internal static int NumberOfCurves = 3;
        /// <summary>
        /// (11 + 1) × 3 + 1 = 37: one count byte plus three curves of one length byte and 11 values
        /// each. It must equal SizeConst 37 on the audiogram fields.
        /// </summary>
        internal static int CurvesLength = (NumberOfCurveFrequecies + 1) * NumberOfCurves + 1;
        internal static int LongStringLength = 32;
        /// <summary>
        /// 32 × 2 = 64. Multiplied by 8 programs it gives ProgramMiscLengthPrograms = 512, the
        /// SizeConst of ProgramMisc.
        /// </summary>
        internal static int LongStringSize = LongStringLength*2;

        internal static int ShortStringLength = 16;
        internal static int ShortStringSize = ShortStringLength*2;
        internal static int CorrectionIdentitiesLength = 20;
        /// <summary>
        /// Eight program slots, matching SizeConst 8 of the per-program arrays and AllProgramCount.
        /// </summary>
        internal static int NumberOfPrograms = 8;
        /// <summary>
        /// 37 × 8 = 296, the SizeConst of Targets, CustomTargets and CustomEnvironmentOffsets.
        /// Program n (1-based) starts at byte (n - 1) × 37.
        /// </summary>
        internal static int CurvesLengthPrograms = CurvesLength * NumberOfPrograms;
        /// <summary>
        /// 20 × 8 = 160, the SizeConst of CorrectionIdentities.
        /// </summary>
        internal static int CorrectionIdentitiesLengthPrograms = CorrectionIdentitiesLength * NumberOfPrograms;
        internal static int ProgramMiscLengthPrograms = LongStringSize * NumberOfPrograms;
    }

    /// <summary>
    /// The three layouts a stored item can have. Initialize picks one from the Version word, and
    /// every per-layout switch in AlgoInfoSpaceStorage branches on it.
    /// </summary>
    private enum AlgoFrameWork
    {
        /// <summary>
        /// Oldest layout, FittingSoftwareDataItemP1. It has no CircuitType, HIExpLevel,
        /// HearingInstrumentMisc, AudiogramType, ProgramMisc, CompressionMode or LFBassBoost, so
        /// those features are ignored on set and read as null.
        /// </summary>
        AlgoPalpatine1,
        /// <summary>
        /// Version 0x0200 layout, FittingSoftwareDataItemPP1. It adds CircuitType, HIExpLevel,
        /// HearingInstrumentMisc and ProgramMisc, but lacks AudiogramType, CompressionMode and
        /// LFBassBoost.
        /// </summary>
        AlgoPalpatinePrime,
        /// <summary>
        /// Version 0x0201 (or 0) layout, FittingSoftwareDataItem. It is the only one with
        /// AudiogramType, CompressionMode and LFBassBoost.
        /// </summary>
        AlgoPalpatine2AndCurrent
    }

        /// <summary>
        /// Holds one ear's decoded item. The common getters and setters edit DataItemCommon
        /// directly. Of the three layout structs, only the one matching _CurrentAlgoFrameWork is
        /// decoded and holds the per-program data; the others stay default. GetRawData merges
        /// DataItemCommon and the active layout back into bytes.
        /// </summary>
        internal class AlgoInfoSpaceStorage
        {
            #region Member Variables 
            /// <summary>
            /// A public field, so the static audiogram helpers can assign its arrays through
            /// storage.DataItemCommon and change the stored struct itself rather than a copy.
            /// </summary>
            public FittingSoftWareCommon DataItemCommon;

            /// <summary>
            /// Decoded only when Version selects P1; otherwise it stays default with null arrays.
            /// </summary>
            private FittingSoftwareDataItemP1 _DataItemP1;

            /// <summary>
            /// Decoded only for Version 0x0200.
            /// </summary>
            private FittingSoftwareDataItemPP1 _DataItemPP1;

            /// <summary>
            /// Decoded for the current version or Version 0.
            /// </summary>
            private FittingSoftwareDataItem _DataItemCurrent;


            /// <summary>
            /// Set by Initialize, which overwrites the value the constructor assigns first.
            /// </summary>
            private AlgoFrameWork _CurrentAlgoFrameWork;


            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets the side.
            /// </summary>
            /// <value>The side.</value>
            public EarSide Side
            {
                // Used to find this storage again through the static repository when audiogram
                // features are read or written.
                get; set;
            }


            /// <summary>
            /// Gets or sets the data item.
            /// </summary>
            /// <value>The data item.</value>
            public FittingSoftwareDataItem DataItem { get; set; }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="AlgoInfoSpaceStorage"/> class.
            /// </summary>
            /// <param name="side">The side.</param>
            /// <param name="data">The data.</param>
            public AlgoInfoSpaceStorage(EarSide side, byte[] data)
            {
                Side = side;
                _CurrentAlgoFrameWork = AlgoFrameWork.AlgoPalpatine2AndCurrent;
                // Decoding happens during construction, so a new storage already holds typed
                // values. A buffer shorter than the chosen layout decodes to a default layout
                // struct with null arrays.
                Initialize(data);
            }

            /// <summary>
            /// Sets the fitting soft ware data item.
            /// </summary>
            /// <param name="featureId">The feature id.</param>
            /// <param name="ProgramIndex"></param>
            /// <param name="value">The value.</param>
            public void SetFittingSoftWareDataItem(string featureId, int ProgramIndex, object value)
            {
                // Program numbers are 1-based: slot = ProgramIndex - 1, so program 1 writes
                // element 0 and valid input is 1..8.
                int index = ProgramIndex - 1;

                switch (featureId)
                {
                    // Flags are cast to bool, so a value of another boxed type throws
                    // InvalidCastException. The flag is stored as one byte through BoolToByte.
                    case "FittingSoftwareData.IsAutorelated":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.IsAutorelated.SetValue(BoolToByte((bool)value), index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.IsAutorelated.SetValue(BoolToByte((bool)value), index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.IsAutorelated.SetValue(BoolToByte((bool)value), index);
                                    break;
                            }
                            break;
                        }
                    case "FittingSoftwareData.SatisfyEnabled":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.SatisfyEnabled.SetValue(BoolToByte((bool)value), index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.SatisfyEnabled.SetValue(BoolToByte((bool)value), index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.SatisfyEnabled.SetValue(BoolToByte((bool)value), index);
                                    break;
                            }
                            break;
                        }
                    // value goes to Array.SetValue as given, so its boxed type has to be storable
                    // in the field's element type. That is byte here, and Int16, Int32 or Int64
                    // for the fields that follow.
                    case "FittingSoftwareData.FeedbackCalibrationValue":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.FeedbackCalibrationValue.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.FeedbackCalibrationValue.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.FeedbackCalibrationValue.SetValue(value, index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.SatisfyRationale":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.SatisfyRationale.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.SatisfyRationale.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.SatisfyRationale.SetValue(value, index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.SatisfyFinalTargetType":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.SatisfyFinalTargetType.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.SatisfyFinalTargetType.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.SatisfyFinalTargetType.SetValue(value, index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.ProgramLocation":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.ProgramLocation.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.ProgramLocation.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.ProgramLocation.SetValue(value, index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.SatisfyUsage":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.SatisfyUsage.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.SatisfyUsage.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.SatisfyUsage.SetValue(value, index);
                                    break;
                            }

                            break;
                        }
                    // EnvironmentId is also what ReadProgramCount scans: a positive value marks
                    // the program as present.
                    case "FittingSoftwareData.EnvironmentId":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.EnvironmentId.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.EnvironmentId.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.EnvironmentId.SetValue(value, index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.FittingRule":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    _DataItemP1.FittingRule.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    _DataItemPP1.FittingRule.SetValue(value, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    _DataItemCurrent.FittingRule.SetValue(value, index);
                                    break;
                            }

                            break;
                        }
                    // The curves are encoded into a 37-byte slot and copied over the program's
                    // slot in the 296-byte array. Example: ProgramIndex 3 gives slot 2, bytes
                    // 74..110. A value that is not a Curve[] becomes null and clears the slot to
                    // the empty encoding.
                    case "FittingSoftwareData.Targets":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:

                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemP1.Targets, CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:

                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemPP1.Targets, CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemCurrent.Targets, CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                            }


                            break;
                        }
                    // Uses the same 37-byte per-program slot layout as Targets, applied to the
                    // offsets array.
                    case "FittingSoftwareData.CustomEnvironmentOffsets":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemP1.CustomEnvironmentOffsets,
                                            CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemPP1.CustomEnvironmentOffsets,
                                            CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemCurrent.CustomEnvironmentOffsets,
                                            CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                            }


                            break;
                        }
                    // Same slot layout again, for the custom target curves.
                    case "FittingSoftwareData.CustomTargets":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemP1.CustomTargets, CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemPP1.CustomTargets, CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    AlgoInfoSpace
                                        .SetArrayValues(ref _DataItemCurrent.CustomTargets,
                                            CurvesToByteArray(value as Curve[]),
                                            index * Sizes.CurvesLength, Sizes.CurvesLength);
                                    break;
                            }


                            break;
                        }
                    // Only the current layout has CompressionMode; for older layouts the value is
                    // dropped. Convert.ToByte accepts any convertible value and throws
                    // OverflowException for values outside 0..255.
                    case "FittingSoftwareData.CompressionMode":
                        {
                            if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatine2AndCurrent)
                                _DataItemCurrent.CompressionMode.SetValue(System.Convert.ToByte(value), index);
                            break;
                        }
                    // Same rule as CompressionMode, for the LFBassBoost array of the current
                    // layout.
                    case "FittingSoftwareData.LFBassboost":
                        {
                            if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatine2AndCurrent)
                                _DataItemCurrent.LFBassBoost.SetValue(System.Convert.ToByte(value), index);
                            break;
                        }
                }
            }


            /// <summary>
            /// Sets the fitting soft ware data item.
            /// </summary>
            /// <param name="featureId">The feature id.</param>
            /// <param name="value">The value.</param>
            public void SetFittingSoftWareDataItem(string featureId, object value)
            {
                // Common fields go straight into DataItemCommon. They are placed into the layout
                // only when GetRawData copies DataItemCommon into its Core. Unknown ids are
                // ignored.
                switch (featureId)
                {
                    case "FittingSoftwareData.MaximumVolumeIncrease":
                        // Numeric fields go through Convert.ToInt16, so any convertible value is
                        // accepted, and one outside -32768..32767 throws OverflowException.
                        DataItemCommon.MaximumVolumeIncrease = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.MaximumVolumeDecrease":
                        DataItemCommon.MaximumVolumeDecrease = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.ADLState":
                        DataItemCommon.ADLState = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.PinCode":
                        DataItemCommon.PinCode = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.BinarualCorrection":
                        DataItemCommon.BinarualCorrection = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.UserExpLevel":
                        DataItemCommon.UserExpLevel = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.SpeechTestResult":
                        DataItemCommon.SpeechTestResult = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.SNR":
                        DataItemCommon.SNR = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.WRS":
                        DataItemCommon.WRS = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.TubeSize":
                        DataItemCommon.TubeSize = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.DomeSize":
                        DataItemCommon.DomeSize = System.Convert.ToInt16(value);
                        break;
                    case "JALLERIX.DelayedActivationReferenceValue":
                        DataItemCommon.DelayedActivationReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "JALLERIX.DelayedActivationFlightModeReferenceValue":
                        DataItemCommon.DelayedActivationFlightModeReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.LowBatteryWarningReferenceValue":
                        DataItemCommon.LowBatteryWarningReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.PowerDownReferenceValue":
                        DataItemCommon.PowerDownReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.Preset1ReferenceValue":
                        DataItemCommon.Preset1ReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.Preset2ReferenceValue":
                        DataItemCommon.Preset2ReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.Preset3ReferenceValue":
                        DataItemCommon.Preset3ReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.Preset4ReferenceValue":
                        DataItemCommon.Preset4ReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.VolumeChangeReferenceValue":
                        DataItemCommon.VolumeChangeReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.VolumeLimitReferenceValue":
                        DataItemCommon.VolumeLimitReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.AutoPhoneReferenceValue":
                        DataItemCommon.AutoPhoneReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.DAIReferenceValue":
                        DataItemCommon.DAIReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.BTBStreamingReferenceValue":
                        DataItemCommon.BTBStreamingReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.ExternalStreamingEnabledReferenceValue":
                        DataItemCommon.ExternalStreamingEnabledReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.WirelessPairingSucceededReferenceValue":
                        DataItemCommon.WirelessPairingSucceededReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.BluetoothPhoneRingingReferenceValue":
                        DataItemCommon.BluetoothPhoneRingingReferenceValue = System.Convert.ToInt16(value);
                        break;
                    case "FittingSoftwareData.WirelessExitReferenceValue":
                        DataItemCommon.WirelessExitReferenceValue = System.Convert.ToInt16(value);
                        break;
                    // String fields are stored from ToString() and limited to the fixed SizeConst
                    // width of their ByValTStr field when marshalled.
                    case "FittingSoftwareData.ClientName":
                        DataItemCommon.ClientName = value.ToString();
                        break;
                    case "FittingSoftwareData.ProgrammingSoftware":
                        DataItemCommon.ProgrammingSoftware = value.ToString();
                        break;
                    case "FittingSoftwareData.ProgrammingSoftwareVersion":
                        DataItemCommon.ProgrammingSoftwareVersion = value.ToString();
                        break;

                    case "FittingSoftwareData.AudiogramThr":
                    case "FittingSoftwareData.AudiogramBCL":
                    case "FittingSoftwareData.AudiogramLDL":
                    case "FittingSoftwareData.AudiogramMCL":
                        // Audiograms are encoded through the static SetAudiogram, which looks
                        // storage up by Side. It changes this instance only while this instance is
                        // the one registered for that side.
                        SetAudiogram(Side, featureId, value as Curve[]);
                        break;
                    case "FittingSoftwareData.ADLResetDate":
                        // The value has to be a boxed DateTimeOffset. Only its Ticks are kept, so
                        // the offset is lost and the getter returns the long tick count.
                        DateTimeOffset dateTimeOffset = ((DateTimeOffset)value);
                        DataItemCommon.ADLResetDate = dateTimeOffset.Ticks;
                        break;
                    case "FittingSoftwareData.CircuitType":
                        {
                            // P1 has no CircuitType. PP1 and the current layout each write their
                            // own field.
                            if (_CurrentAlgoFrameWork != AlgoFrameWork.AlgoPalpatine1)
                            {
                                if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatinePrime)
                                {
                                    _DataItemPP1.CircuitType = System.Convert.ToInt16(value);
                                }
                                else
                                {
                                    _DataItemCurrent.CircuitType = System.Convert.ToInt16(value);
                                }
                            }
                            break;

                        }
                    // Same layout rule as CircuitType: ignored for P1.
                    case "FittingSoftwareData.HIExpLevel":
                        {
                            if (_CurrentAlgoFrameWork != AlgoFrameWork.AlgoPalpatine1)
                            {
                                if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatinePrime)
                                {
                                    _DataItemPP1.HIExpLevel = System.Convert.ToInt16(value);
                                }
                                else
                                {
                                    _DataItemCurrent.HIExpLevel = System.Convert.ToInt16(value);
                                }
                            }
                            break;

                        }
                    // Same layout rule; the string is limited to the 64-character ByValTStr width
                    // when marshalled.
                    case "FittingSoftwareData.HearingInstrumentMisc":
                        {
                            if (_CurrentAlgoFrameWork != AlgoFrameWork.AlgoPalpatine1)
                            {
                                if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatinePrime)
                                {
                                    _DataItemPP1.HearingInstrumentMisc = value.ToString();
                                }
                                else
                                {
                                    _DataItemCurrent.HearingInstrumentMisc = value.ToString();
                                }
                            }
                            break;

                        }
                    // AudiogramType exists only in the current layout and is ignored for the
                    // others.
                    case "FittingSoftwareData.AudiogramType":
                        {
                            if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatine2AndCurrent)
                                _DataItemCurrent.AudiogramType = System.Convert.ToInt16(value);
                            break;
                        }

                }
            }

            /// <summary>
            /// Copies DataItemCommon into the active layout's Core before marshalling, because the
            /// common setters edit DataItemCommon only. Without the copy, the bytes would carry the
            /// common block as first decoded. The struct assignment copies field values, while
            /// array fields such as the audiograms become shared references.
            /// </summary>
            public byte[] GetRawData()
            {
                byte[] rawdata = null;
                switch (_CurrentAlgoFrameWork)
                {
                    case AlgoFrameWork.AlgoPalpatine1:
                        _DataItemP1.Core = DataItemCommon;
                        // Marshalled at the P1 size, so the result is shorter than for the other
                        // layouts.
                        rawdata = _DataItemP1.ToByteArray();
                        break;
                    case AlgoFrameWork.AlgoPalpatinePrime:
                        _DataItemPP1.Core = DataItemCommon;
                        rawdata = _DataItemPP1.ToByteArray();
                        break;
                    case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                        _DataItemCurrent.Core = DataItemCommon;
                        rawdata = _DataItemCurrent.ToByteArray();
                        break;
                }
                return rawdata;
            }
            /// <summary>
            /// Gets the fitting soft ware data item.
            /// </summary>
            /// <param name="featureId">The feature id.</param>
            /// <returns></returns>
            public object GetFittingSoftWareDataItem(string featureId)
            {
                object value = null;
                // Common fields are read from DataItemCommon, not from a layout's Core, so edits
                // show up at once, before any Write. Unknown ids return null.
                switch (featureId)
                {
                    case "FittingSoftwareData.MaximumVolumeIncrease":
                        // Numeric fields are returned as boxed Int16, and strings as stored.
                        value = DataItemCommon.MaximumVolumeIncrease;
                        break;
                    case "FittingSoftwareData.MaximumVolumeDecrease":
                        value = DataItemCommon.MaximumVolumeDecrease;
                        break;
                    case "FittingSoftwareData.ADLState":
                        value = DataItemCommon.ADLState;
                        break;
                    case "FittingSoftwareData.PinCode":
                        value = DataItemCommon.PinCode;
                        break;
                    case "FittingSoftwareData.BinarualCorrection":
                        value = DataItemCommon.BinarualCorrection;
                        break;
                    case "FittingSoftwareData.UserExpLevel":
                        value = DataItemCommon.UserExpLevel;
                        break;
                    case "FittingSoftwareData.SpeechTestResult":
                        value = DataItemCommon.SpeechTestResult;
                        break;
                    case "FittingSoftwareData.SNR":
                        value = DataItemCommon.SNR;
                        break;
                    case "FittingSoftwareData.WRS":
                        value = DataItemCommon.WRS;
                        break;
                    case "FittingSoftwareData.TubeSize":
                        value = DataItemCommon.TubeSize;
                        break;
                    case "FittingSoftwareData.DomeSize":
                        value = DataItemCommon.DomeSize;
                        break;
                    case "JALLERIX.DelayedActivationReferenceValue":
                        value = DataItemCommon.DelayedActivationReferenceValue;
                        break;
                    case "JALLERIX.DelayedActivationFlightModeReferenceValue":
                        value = DataItemCommon.DelayedActivationFlightModeReferenceValue;
                        break;
                    case "FittingSoftwareData.LowBatteryWarningReferenceValue":
                        value = DataItemCommon.LowBatteryWarningReferenceValue;
                        break;
                    case "FittingSoftwareData.PowerDownReferenceValue":
                        value = DataItemCommon.PowerDownReferenceValue;
                        break;
                    case "FittingSoftwareData.Preset1ReferenceValue":
                        value = DataItemCommon.Preset1ReferenceValue;
                        break;
                    case "FittingSoftwareData.Preset2ReferenceValue":
                        value = DataItemCommon.Preset2ReferenceValue;
                        break;
                    case "FittingSoftwareData.Preset3ReferenceValue":
                        value = DataItemCommon.Preset3ReferenceValue;
                        break;
                    case "FittingSoftwareData.Preset4ReferenceValue":
                        value = DataItemCommon.Preset4ReferenceValue;
                        break;
                    case "FittingSoftwareData.VolumeChangeReferenceValue":
                        value = DataItemCommon.VolumeChangeReferenceValue;
                        break;
                    case "FittingSoftwareData.VolumeLimitReferenceValue":
                        value = DataItemCommon.VolumeLimitReferenceValue;
                        break;
                    case "FittingSoftwareData.AutoPhoneReferenceValue":
                        value = DataItemCommon.AutoPhoneReferenceValue;
                        break;
                    case "FittingSoftwareData.DAIReferenceValue":
                        value = DataItemCommon.DAIReferenceValue;
                        break;
                    case "FittingSoftwareData.BTBStreamingReferenceValue":
                        value = DataItemCommon.BTBStreamingReferenceValue;
                        break;
                    case "FittingSoftwareData.ExternalStreamingEnabledReferenceValue":
                        value = DataItemCommon.ExternalStreamingEnabledReferenceValue;
                        break;
                    case "FittingSoftwareData.WirelessPairingSucceededReferenceValue":
                        value = DataItemCommon.WirelessPairingSucceededReferenceValue;
                        break;
                    case "FittingSoftwareData.BluetoothPhoneRingingReferenceValue":
                        value = DataItemCommon.BluetoothPhoneRingingReferenceValue;
                        break;
                    case "FittingSoftwareData.WirelessExitReferenceValue":
                        value = DataItemCommon.WirelessExitReferenceValue;
                        break;
                    case "FittingSoftwareData.ClientName":
                        value = DataItemCommon.ClientName;
                        break;
                    case "FittingSoftwareData.ProgrammingSoftware":
                        value = DataItemCommon.ProgrammingSoftware;
                        break;
                    case "FittingSoftwareData.ProgrammingSoftwareVersion":
                        value = DataItemCommon.ProgrammingSoftwareVersion;
                        break;
                    case "FittingSoftwareData.AudiogramThr":
                    case "FittingSoftwareData.AudiogramBCL":
                    case "FittingSoftwareData.AudiogramLDL":
                    case "FittingSoftwareData.AudiogramMCL":
                        // Decoded through the static GetAudiogram by Side. Null comes back if no
                        // storage is registered for that side or decoding fails.
                        value = GetAudiogram(Side, featureId);
                        break;
                    case "FittingSoftwareData.ADLResetDate":
                        // Returned as the raw long tick count, not as a DateTimeOffset.
                        value = DataItemCommon.ADLResetDate;
                        break;
                    case "FittingSoftwareData.CircuitType":
                        {
                            // Stays null for the P1 layout, which has no such field.
                            if (_CurrentAlgoFrameWork != AlgoFrameWork.AlgoPalpatine1)
                            {

                                if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatinePrime)
                                {
                                    value = _DataItemPP1.CircuitType;
                                }
                                else
                                {
                                    value = _DataItemCurrent.CircuitType;
                                }
                            }
                            break;

                        }
                    case "FittingSoftwareData.HIExpLevel":
                        {
                            if (_CurrentAlgoFrameWork != AlgoFrameWork.AlgoPalpatine1)
                            {
                                if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatinePrime)
                                {
                                    value = _DataItemPP1.HIExpLevel;
                                }
                                else
                                {
                                    value = _DataItemCurrent.HIExpLevel;
                                }
                            }
                            break;

                        }
                    case "FittingSoftwareData.HearingInstrumentMisc":
                        {
                            if (_CurrentAlgoFrameWork != AlgoFrameWork.AlgoPalpatine1)
                            {
                                if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatinePrime)
                                {
                                    value = _DataItemPP1.HearingInstrumentMisc;
                                }
                                else
                                {
                                    value = _DataItemCurrent.HearingInstrumentMisc;
                                }
                            }
                            break;

                        }
                    // Null unless the current layout is active.
                    case "FittingSoftwareData.AudiogramType":
                        {
                            if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatine2AndCurrent)
                                value = _DataItemCurrent.AudiogramType;
                            break;
                        }
                }
                return value;
            }

            /// <summary>
            /// Per-program read using the same 1-based ProgramIndex as the setter. Flags come back
            /// as bool, curve fields as Curve[] (null for an empty slot), CompressionMode and
            /// LFBassboost as strings, and other arrays as the boxed element. Unknown ids return
            /// null.
            /// </summary>
            public object GetFittingSoftWareDataItem(string featureId, int ProgramIndex)
            {
                object value = null;
                int index = ProgramIndex - 1;
                switch (featureId)
                {
                    case "FittingSoftwareData.IsAutorelated":
                        switch (_CurrentAlgoFrameWork)
                        {
                            case AlgoFrameWork.AlgoPalpatine1:
                                // The boxed byte is unboxed, and any nonzero value yields true.
                                value = BoolFromByte((byte)_DataItemP1.IsAutorelated.GetValue(index));
                                break;
                            case AlgoFrameWork.AlgoPalpatinePrime:
                                value = BoolFromByte((byte)_DataItemPP1.IsAutorelated.GetValue(index));
                                break;
                            case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                value = BoolFromByte((byte)_DataItemCurrent.IsAutorelated.GetValue(index));
                                break;
                        }
                        break;
                    case "FittingSoftwareData.SatisfyEnabled":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = BoolFromByte((byte)_DataItemP1.SatisfyEnabled.GetValue(index));
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = BoolFromByte((byte)_DataItemPP1.SatisfyEnabled.GetValue(index));
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = BoolFromByte((byte)_DataItemCurrent.SatisfyEnabled.GetValue(index));
                                    break;
                            }
                            break;
                        }
                    case "FittingSoftwareData.FeedbackCalibrationValue":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    // Returned as the boxed element of the layout's array, here a
                                    // byte; the setter has to receive the same element type back.
                                    value = _DataItemP1.FeedbackCalibrationValue.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = _DataItemPP1.FeedbackCalibrationValue.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = _DataItemCurrent.FeedbackCalibrationValue.GetValue(index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.SatisfyRationale":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = _DataItemP1.SatisfyRationale.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = _DataItemPP1.SatisfyRationale.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = _DataItemCurrent.SatisfyRationale.GetValue(index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.SatisfyFinalTargetType":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = _DataItemP1.SatisfyFinalTargetType.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = _DataItemPP1.SatisfyFinalTargetType.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = _DataItemCurrent.SatisfyFinalTargetType.GetValue(index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.ProgramLocation":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = _DataItemP1.ProgramLocation.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = _DataItemPP1.ProgramLocation.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = _DataItemCurrent.ProgramLocation.GetValue(index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.SatisfyUsage":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = _DataItemP1.SatisfyUsage.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = _DataItemPP1.SatisfyUsage.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = _DataItemCurrent.SatisfyUsage.GetValue(index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.EnvironmentId":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = _DataItemP1.EnvironmentId.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = _DataItemPP1.EnvironmentId.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = _DataItemCurrent.EnvironmentId.GetValue(index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.FittingRule":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = _DataItemP1.FittingRule.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = _DataItemPP1.FittingRule.GetValue(index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = _DataItemCurrent.FittingRule.GetValue(index);
                                    break;
                            }

                            break;
                        }
                    case "FittingSoftwareData.Targets":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    // This parses the Targets slot of the program, starting at
                                    // index * 37, where each slot holds up to 3
                                    // curves.
                                    value =
                                        AlgoInfoSpace.GetCurvesFromByteArrayProgramIndex(_DataItemP1.Targets,
                                            index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value =
                                        AlgoInfoSpace.GetCurvesFromByteArrayProgramIndex(_DataItemPP1.Targets,
                                            index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value =
                                        AlgoInfoSpace.GetCurvesFromByteArrayProgramIndex(_DataItemCurrent.Targets,
                                            index);
                                    break;
                            }


                            break;
                        }
                    // Uses the same 37-byte per-program slots as Targets.
                    case "FittingSoftwareData.CustomEnvironmentOffsets":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value = AlgoInfoSpace
                                        .GetCurvesFromByteArrayProgramIndex(_DataItemP1.CustomEnvironmentOffsets,
                                            index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value = AlgoInfoSpace
                                        .GetCurvesFromByteArrayProgramIndex(_DataItemPP1.CustomEnvironmentOffsets,
                                            index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value = AlgoInfoSpace
                                        .GetCurvesFromByteArrayProgramIndex(_DataItemCurrent.CustomEnvironmentOffsets,
                                            index);
                                    break;
                            }


                            break;
                        }
                    case "FittingSoftwareData.CustomTargets":
                        {
                            switch (_CurrentAlgoFrameWork)
                            {
                                case AlgoFrameWork.AlgoPalpatine1:
                                    value =
                                        AlgoInfoSpace
                                            .GetCurvesFromByteArrayProgramIndex(_DataItemP1.CustomTargets, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatinePrime:
                                    value =
                                        AlgoInfoSpace
                                            .GetCurvesFromByteArrayProgramIndex(_DataItemPP1.CustomTargets, index);
                                    break;
                                case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                                    value =
                                        AlgoInfoSpace
                                            .GetCurvesFromByteArrayProgramIndex(_DataItemCurrent.CustomTargets, index);
                                    break;
                            }


                            break;
                        }
                    case "FittingSoftwareData.CompressionMode":
                        {
                            // Returned as the decimal string of the byte. Convert.ToByte in the
                            // setter accepts this string back.
                            if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatine2AndCurrent)
                                value = _DataItemCurrent.CompressionMode.GetValue(index).ToString();
                            break;
                        }
                    case "FittingSoftwareData.LFBassboost":
                        {
                            // Same string form as CompressionMode, and null for the older layouts.
                            if (_CurrentAlgoFrameWork == AlgoFrameWork.AlgoPalpatine2AndCurrent)
                                value = _DataItemCurrent.LFBassBoost.GetValue(index).ToString();
                            break;
                        }
                }
                return value;
            }

            /// <summary>
            /// Adds to the counters passed in rather than resetting them; the static
            /// ReadProgramCount zeroes them first.
            /// </summary>
            public void ReadProgramCount(ref int actualProgramCount, ref int accessoryProgramCount)
            {
                long[] EnvIds = null;
                switch (_CurrentAlgoFrameWork)
                {
                    case AlgoFrameWork.AlgoPalpatine1:
                        EnvIds = _DataItemP1.EnvironmentId;
                        break;
                    case AlgoFrameWork.AlgoPalpatinePrime:
                        EnvIds = _DataItemPP1.EnvironmentId;
                        break;
                    case AlgoFrameWork.AlgoPalpatine2AndCurrent:
                        EnvIds = _DataItemCurrent.EnvironmentId;
                        break;
                }
                // Null only when the active layout's struct was never decoded and its array is
                // still default.
                if (EnvIds != null)
                {
                    // Scans AllProgramCount (8) slots. Any positive id counts; zero and negative
                    // ids do not.
                    for (int i = 0; i < AlgoInfoSpace.AllProgramCount; i++)
                    {
                        if (EnvIds[i] > 0)
                        {
                            // This is a slot index, not a program number: slots 4..7 (programs
                            // 5..8) are accessory.
                            if (i >= AlgoInfoSpace.AccessoryProgramStartIndex)
                            {
                                accessoryProgramCount++;
                            }
                            else
                            {
                                actualProgramCount++;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Decodes the buffer twice, first as the common block to read Version, then as the
            /// full layout chosen by it. Version 0x0201 or 0 selects current, 0x0200 selects PP1,
            /// and anything else selects P1.
            /// </summary>
            private void Initialize(byte[] data)
            {
                // DataItemCommon comes from this first decode, not from the layout's Core, and it
                // is what later getters and setters use.
                DataItemCommon = data.ToFittingSoftWareCommon();
                // A failed common decode also gives Version 0, so such a buffer is tried as the
                // current layout.
                if (DataItemCommon.Version == AlgoInfoSpace.DataStructureVersionCurrent || DataItemCommon.Version == 0)
                {
                    _CurrentAlgoFrameWork = AlgoFrameWork.AlgoPalpatine2AndCurrent;
                    _DataItemCurrent = data.ToFittingSoftwareDataItem();
                    // A zero version, for example from the all-zero buffer of
                    // InitializeNewStorage, is stamped with the current version so the next Write
                    // records it. Core in _DataItemCurrent still holds 0 until GetRawData copies
                    // DataItemCommon over it.
                    if (DataItemCommon.Version == 0)
                        DataItemCommon.Version = AlgoInfoSpace.DataStructureVersionCurrent;
                }
                else if (DataItemCommon.Version == AlgoInfoSpace.DataStructureVersionPP1)
                {
                    _CurrentAlgoFrameWork = AlgoFrameWork.AlgoPalpatinePrime;
                    _DataItemPP1 = data.ToFittingSoftWareDataItemPP1();
                }
                else
                {
                    // Unrecognised versions are decoded as P1 rather than rejected.
                    _CurrentAlgoFrameWork = AlgoFrameWork.AlgoPalpatine1;
                    _DataItemP1 = data.ToFittingSoftWareDataItemP1();
                }
            }


            #endregion
        }


        #endregion

        #region Low Level RAM Access Structures

        /// <summary>
        /// Defines a C# structure of the common contents of the Infospace layout Item.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FittingSoftWareCommon
        {
            /// <summary>
            /// Leading field of every layout through Core. Initialize reads it to choose the
            /// layout.
            /// </summary>
            public Int16 Version;

            /// <summary>
            /// 11 entries, the same count as DefaultFrequencies.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public Int16[] Frequencies;

            /// <summary>
            /// From here to WirelessExitReferenceValue, each Int16 field maps one-to-one to a
            /// feature id in the storage's common get and set switches.
            /// </summary>
            public Int16 MaximumVolumeIncrease;

            public Int16 MaximumVolumeDecrease;

            public Int16 ADLState;

            public Int16 PinCode;

            public Int16 BinarualCorrection;

            public Int16 UserExpLevel;

            public Int16 SpeechTestResult;

            public Int16 SNR;

            public Int16 WRS;

            public Int16 TubeSize;

            public Int16 DomeSize;

            public Int16 DelayedActivationReferenceValue;

            public Int16 DelayedActivationFlightModeReferenceValue;

            public Int16 LowBatteryWarningReferenceValue;

            public Int16 PowerDownReferenceValue;

            public Int16 Preset1ReferenceValue;
            public Int16 Preset2ReferenceValue;
            public Int16 Preset3ReferenceValue;
            public Int16 Preset4ReferenceValue;

            public Int16 VolumeChangeReferenceValue;

            public Int16 VolumeLimitReferenceValue;

            public Int16 AutoPhoneReferenceValue;

            public Int16 DAIReferenceValue;

            public Int16 BTBStreamingReferenceValue;

            public Int16 ExternalStreamingEnabledReferenceValue;

            public Int16 WirelessPairingSucceededReferenceValue;

            public Int16 BluetoothPhoneRingingReferenceValue;

            public Int16 WirelessExitReferenceValue;

            /// <summary>
            /// Fixed-width inline string of SizeConst 64 characters. Longer text does not fit and
            /// is cut when marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ClientName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ProgrammingSoftware;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ProgrammingSoftwareVersion;

            /// <summary>
            /// 37 bytes = Sizes.CurvesLength: one curve slot in the CurvesToByteArray format, a
            /// count byte plus three 12-byte curves.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 37)]
            public byte[] AudiogramThr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 37)]
            public byte[] AudiogramBCL;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 37)]
            public byte[] AudiogramLDL;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 37)]
            public byte[] AudiogramMCL;


            /// <summary>
            /// Tick count taken from a DateTimeOffset by the ADLResetDate setter.
            /// </summary>
            public long ADLResetDate;
        }


        /// <summary>
        /// Current layout (Version 0x0201). Pack = 1 and Sequential place fields back to back in
        /// declaration order. Reordering, resizing or inserting a field moves every later byte
        /// offset and changes how stored items decode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FittingSoftwareDataItem
        {
            /// <summary>
            /// Embedded common block, filled from DataItemCommon by GetRawData just before
            /// marshalling.
            /// </summary>
            public FittingSoftWareCommon Core;
            public Int16 CircuitType;

            public Int16 HIExpLevel;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string HearingInstrumentMisc;


            /// <summary>
            /// AudiogramType sits before IsAutorelated, so from there on every offset is 2 bytes
            /// later than the same field in PP1.
            /// </summary>
            public Int16 AudiogramType;

            /// <summary>
            /// Per-program arrays of 8 entries, indexed by ProgramIndex - 1.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] IsAutorelated;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SatisfyEnabled;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] FeedbackCalibrationValue;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] SatisfyRationale;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] SatisfyFinalTargetType;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] ProgramLocation;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int32[] SatisfyUsage;


            /// <summary>
            /// Positive entries mark programs counted by ReadProgramCount.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int64[] EnvironmentId;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int64[] FittingRule;

            /// <summary>
            /// holds the value for the correction identities
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)]
            public byte[] CorrectionIdentities;

            /// <summary>
            /// holds the values for the targers for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] Targets;

            /// <summary>
            /// holds the values for the CustomEnvironmentOffsets for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] CustomEnvironmentOffsets;

            /// <summary>
            /// holds the values for the CustomTargets for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] CustomTargets;

            /// <summary>
            /// No feature id in the storage maps to ProgramMiscLength or ProgramMisc. They are kept
            /// as decoded and marshalled back on write.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string ProgramMiscLength;

            /// <summary>
            /// 512 characters = Sizes.ProgramMiscLengthPrograms (64 × 8).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string ProgramMisc;

            /// <summary>
            /// CompressionMode and LFBassBoost exist only in this layout and close it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] CompressionMode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] LFBassBoost;
        }

        /// <summary>
        /// P1 layout: Core followed directly by the per-program arrays, with no instrument fields
        /// or ProgramMisc. IsAutorelated therefore starts right after the common block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FittingSoftwareDataItemP1
        {
            /// <summary>
            /// Same common block as the other layouts, so Version is read at the same offset
            /// whatever the layout.
            /// </summary>
            public FittingSoftWareCommon Core;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] IsAutorelated;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SatisfyEnabled;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] FeedbackCalibrationValue;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] SatisfyRationale;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] SatisfyFinalTargetType;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] ProgramLocation;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int32[] SatisfyUsage;


            /// <summary>
            /// Scanned by ReadProgramCount when P1 is active.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int64[] EnvironmentId;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int64[] FittingRule;

            /// <summary>
            /// holds the value for the correction identities
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)]
            public byte[] CorrectionIdentities;

            /// <summary>
            /// holds the values for the targers for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] Targets;

            /// <summary>
            /// holds the values for the CustomEnvironmentOffsets for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] CustomEnvironmentOffsets;

            /// <summary>
            /// holds the values for the CustomTargets for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] CustomTargets;
        }


        /// <summary>
        /// PP1 layout (Version 0x0200): the current layout's fields without AudiogramType,
        /// CompressionMode and LFBassBoost.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FittingSoftwareDataItemPP1
        {
            public FittingSoftWareCommon Core;


            /// <summary>
            /// CircuitType, HIExpLevel and HearingInstrumentMisc follow Core as in the current
            /// layout, so their offsets match it.
            /// </summary>
            public Int16 CircuitType;

            public Int16 HIExpLevel;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string HearingInstrumentMisc;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] IsAutorelated;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SatisfyEnabled;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] FeedbackCalibrationValue;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] SatisfyRationale;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] SatisfyFinalTargetType;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] ProgramLocation;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int32[] SatisfyUsage;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int64[] EnvironmentId;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int64[] FittingRule;

            /// <summary>
            /// holds the value for the correction identities
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)]
            public byte[] CorrectionIdentities;

            /// <summary>
            /// holds the values for the targers for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] Targets;

            /// <summary>
            /// holds the values for the CustomEnvironmentOffsets for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] CustomEnvironmentOffsets;

            /// <summary>
            /// holds the values for the CustomTargets for the 8 programs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
            public byte[] CustomTargets;

            /// <summary>
            /// As in the current layout, no feature id maps to these two strings.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string ProgramMiscLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string ProgramMisc;
        }


        #endregion

    }
}
