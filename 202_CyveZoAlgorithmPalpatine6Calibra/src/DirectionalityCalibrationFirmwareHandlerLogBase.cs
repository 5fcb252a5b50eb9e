/*
 * Reads calibration variables from two firmware images over a communication channel, scales them
 * into decimal text and turns that text into a calibration dictionary. PrepareLogging must run
 * first: it registers which firmware variables to log and how each value is scaled.
 * GetCalibrationData then calls LogOutput, which runs PrepareParameters to read the bit shift,
 * round count and correction factors into the shared parameters table. LogOutput writes each
 * variable as a "name = { values }" line to the console, an in-memory stream or both. The
 * in-memory text is filtered into loggedData and parsed back into keyed strings, with real and
 * imaginary parts merged into complex-number lists.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Text;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;


namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class DirectionalityCalibrationFirmwareHandlerLogBase : DirectionalityCalibrationFirmwareHandlerBase
    {
        #region private & internal var
        /// <summary>
        /// Set by StartTiming and cleared by EndTiming, so only the first EndTiming after a
        /// StartTiming measures anything.
        /// </summary>
        private bool isTiming;
        private double timingSeconds;
        private DateTime startTime;
        /// <summary>
        /// Maps a firmware variable name to its LogInfo; filled by PrepareLogging and walked by
        /// LogOutput.
        /// </summary>
        internal Hashtable variableToLog;
        /// <summary>
        /// Keys used in this class are "bitshift" and "rounds" (boxed shorts) and
        /// "correction4fconjr" and "correction4f" (ArrayLists of doubles, one per array element).
        /// </summary>
        internal Hashtable parameters; // additional parameters - scaling values and so on

        
        internal VariableSymbol vsMeasurementTime;
        internal VariableSymbol vsProgramReset;
        /// <summary>
        /// Non-comment, non-empty lines captured from the last LogOutput run, as parsed by
        /// GetCalibrationData.
        /// </summary>
        private List<string> loggedData;
        internal Dictionary<string, string> calibrationData;
        #endregion
        #region internal functions
        internal void StartTiming()
        {
            startTime = System.DateTime.Now;
            isTiming = true;
        }
        
        internal TimeSpan EndTiming()
        {
            // Without a prior StartTiming this returns a zero span and leaves TimingSeconds at its
            // last measured value.
            if (isTiming == false)
            {
                return new TimeSpan(00, 00, 00, 00, 00);
            }
            
            isTiming = false;
            TimeSpan result = System.DateTime.Now - startTime;

            timingSeconds = result.TotalSeconds;
            return result;
        }

        /// <summary>
        /// Holds the length of the most recent completed StartTiming/EndTiming interval, or 0
        /// before any.
        /// </summary>
        internal double TimingSeconds
        {
            get
            {
                return this.timingSeconds;
            }
        }

        /// <summary>
        /// Replaces both tables, so any previously registered variables and computed parameters are
        /// discarded.
        /// </summary>
        internal void PrepareLogging()
        {
            variableToLog = new Hashtable();
            parameters = new Hashtable();


            // The varNameInLog value ("rconjr" here) becomes the key in the logged text, and
            // GetCalibrationData later looks up these exact keys, so renaming one here requires
            // the same change there.
            AddVariableToLog(new LogInfo("BL_MAG_state", LoggingType.Both, "rconjr", "Rear Conj Rear", new Calculation(CalculateForConjs)),
                variableToLog);
            AddVariableToLog(new LogInfo("BL_REP_state", LoggingType.Both, "re_fconjr", "Real part of Front Conj Rear", new Calculation(CalculateForFConjR)),
                variableToLog);
            AddVariableToLog(new LogInfo("BL_IMP_state", LoggingType.Both, "im_fconjr", "Image part of Front Conj Rear", new Calculation(CalculateForFConjR)),
                variableToLog);

            AddVariableToLog(new LogInfo("BL_DIRFILTERS_state", LoggingType.Both, "fconjf", "Front Conj Front", new Calculation(CalculateForConjs)),
                variableToLog);

            AddVariableToLog(new LogInfo("BL_fftFRe", LoggingType.Both, "re_fftf", "Real Part of Sound Source to Front MIC", new Calculation(CalculateForF)),
                variableToLog);
            AddVariableToLog(new LogInfo("BL_fftFIm", LoggingType.Both, "im_fftf", "Image Part of Sound Source to Front MIC", new Calculation(CalculateForF)),
                variableToLog);
        }

        /// <summary>
        /// Each call writes to a fresh MemoryStream; only lines that reach that stream, through
        /// Recovery or Both, end up in loggedData.
        /// </summary>
        internal void LogOutput()
        {
            VariableSymbol symb = null;

            MemoryStream MStream = new MemoryStream();
            StreamWriter SWriter = new StreamWriter(MStream);
            
            //1. Prepare parameters
            PrepareParameters();
            
            //2. Calc & Log Variables
            LogLine(Console.Out, "=====================Logging Output===========================");

            // Hashtable enumeration order is not insertion order, so the order of logged blocks is
            // unspecified; GetCalibrationData reads by key and does not depend on it.
            foreach (LogInfo varInfo in variableToLog.Values)
            {
                // Operating-system firmware is searched first, so a name present in both images is
                // read from that symbol here, while AddVariableToLog checks the application image
                // first.
                if (osFirmware.Variables.ContainsKey(varInfo.varName))
                    symb = osFirmware.Variables[varInfo.varName];
                else
                {
                    if (appFirmware.Variables.ContainsKey(varInfo.varName))
                        symb = appFirmware.Variables[varInfo.varName];
                    else
                        symb = null;
                }

                if (symb != null)
                {
                    // One-word symbols are logged as a single value and longer ones element by
                    // element; a WordCount of 0 or less logs nothing.
                    if (symb.WordCount == 1)
                    {
                        switch (varInfo.logType)
                        {
                            case LoggingType.Console:
                                LogSingleValue(channel, symb, varInfo, Console.Out);
                                break;
                            case LoggingType.Recovery:
                                LogSingleValue(channel, symb, varInfo, SWriter);
                                break;
                            case LoggingType.Both:
                                // Each log call reads the symbol from the channel again, so Both
                                // performs two reads and the two outputs can differ if the device
                                // value changes between them.
                                LogSingleValue(channel, symb, varInfo, SWriter);
                                LogSingleValue(channel, symb, varInfo, Console.Out);
                                break;
                        }
                    }

                    if (symb.WordCount > 1)
                    {
                        switch (varInfo.logType)
                        {
                            case LoggingType.Console:
                                LogArrayValue(channel, symb, varInfo, Console.Out);
                                break;
                            case LoggingType.Recovery:
                                LogArrayValue(channel, symb, varInfo, SWriter);
                                break;
                            case LoggingType.Both:
                                LogArrayValue(channel, symb, varInfo, SWriter);
                                LogArrayValue(channel, symb, varInfo, Console.Out);
                                break;
                        }
                    }
                }
            }

            //3.Flush log output
            SWriter.Flush();
            MStream.Flush();

            // 4. Retrieve Calibration data
            loggedData = RetrieveUsefulDataFromLog(MStream);

            MStream.Close();
            SWriter.Close();
        }
        /// <summary>
        /// Reads all lines of the memory stream from its beginning
        /// </summary>
        /// <returns></returns>
        private string[] ReadFromMemoryStream(MemoryStream memStream)
        {
            List<string> LineList = new List<string>();

            // The reader is not disposed here because disposing it would also close the stream
            // that LogOutput still owns.
            StreamReader SReader = new StreamReader(memStream);

            // The writer left the position at the end of the written text; without rewinding, the
            // loop would read nothing.
            SReader.BaseStream.Seek(0, SeekOrigin.Begin);

            while (SReader.EndOfStream == false)
            {
                LineList.Add(SReader.ReadLine());
            }

            return LineList.ToArray();
        }
        /// <summary>
        /// Trim MStream data, save only Useful data without signs '%' and empty lines. 
        /// </summary>
        /// <param name="memStream"></param>
        /// <returns>list of useful lines to save</returns>
        private List<string> RetrieveUsefulDataFromLog(MemoryStream memStream)
        {
            List<string> saveData = new List<string>();

            foreach (string l in ReadFromMemoryStream(memStream))
            {
                // Lines starting with "%" are the separator and comment lines written by
                // LogSingleValue and LogArrayValue; what remains are the "name = { ... }" value
                // lines.
                if (!l.StartsWith("%") && (l.Length > 0))
                    saveData.Add(l);
            }

            return saveData;
        }
        /// <summary>
        /// Logs the output and builds the calibration data from it
        /// </summary>
        protected Dictionary<string, string> GetCalibrationData()
        {
            // Cleared first so that a failed LogOutput cannot leave an earlier run's lines to be
            // parsed.
            this.loggedData = null;
            
            LogOutput();

            var calibrationDataDictionary = new Dictionary<string, string>();

            Dictionary<string, string> finalCalibrationData = new Dictionary<string, string>();

            //determine data
            if (this.loggedData != null)
            {
                // extracting log data 
                foreach (string data in this.loggedData)
                {
                    const char delemiter = '=';

                    var extarctedKeyValuePair = data.Split(delemiter);

                    // A line must contain exactly one '='; a value text holding '=' or a stray
                    // unprefixed line aborts the whole parse.
                    if (extarctedKeyValuePair.GetLength(0) != 2)
                    {
                        throw new DirectionalityCalibrationException("GetCalibrationData faile on different array lengths.");
                    }
                    
                    // Dictionary.Add throws if the same key is logged twice, for example when one
                    // variable appears in both output paths under the same name.
                    calibrationDataDictionary.Add(extarctedKeyValuePair[0].Trim(), extarctedKeyValuePair[1].Trim());
                }

                // combine data
                finalCalibrationData.Add("fconjf", FormatRawLogArray(calibrationDataDictionary["fconjf"]));
                finalCalibrationData.Add("rconjr", FormatRawLogArray(calibrationDataDictionary["rconjr"]));
                finalCalibrationData.Add("fconjr", CombineLoggedArrays(calibrationDataDictionary["re_fconjr"], calibrationDataDictionary["im_fconjr"]));
                finalCalibrationData.Add("fftf", CombineLoggedArrays(calibrationDataDictionary["re_fftf"], calibrationDataDictionary["im_fftf"]));

                // logtest 
                finalCalibrationData.Add("refconjr", FormatRawLogArray(calibrationDataDictionary["re_fconjr"]));
                finalCalibrationData.Add("imfconjr", FormatRawLogArray(calibrationDataDictionary["im_fconjr"]));
                
                // paramters to gross to print here, export some needed values
                finalCalibrationData.Add("correction4fconjr", ArrayListToString((ArrayList)this.parameters["correction4fconjr"]));
                finalCalibrationData.Add("correction4f", ArrayListToString((ArrayList)this.parameters["correction4f"]));
            }

            return finalCalibrationData;
        }

        /// <summary>
        /// GetCalibrationData returns its result without assigning this field.
        /// </summary>
        public Dictionary<string, string> CalibrationData { get { return this.calibrationData; } }
        
        /// <summary>
        /// Example: an ArrayList holding 1.5 and 2 gives "1.5,2"; an empty list gives "".
        /// </summary>
        private string ArrayListToString(ArrayList toConvert)
        {
            string retVal = "";
            foreach (Object tmpObj in toConvert)
            {
                retVal = retVal + tmpObj.ToString() + ",";
            }
                
            return retVal.TrimEnd(',');
        }

        /// <summary>
        /// Pairs element i of the real and imaginary texts into "re+imi" items. Example: re "{ 1,5
        /// 2,0 }" and im "{ -0,5 0,25 }" format to "1.5, 2.0" and "-0.5, 0.25" and yield "
        /// 1.5-0.5i, 2.0+0.25i", with the leading space from the StringBuilder seed.
        /// </summary>
        private string CombineLoggedArrays(string re, string im)
        {
            char[] delim = {','};
            string[] dataRe = FormatRawLogArray(re).Split(delim);
            string[] dataIm = FormatRawLogArray(im).Split(delim);

            if (dataRe.GetLength(0) != dataIm.GetLength(0))
            {
                throw new DirectionalityCalibrationException("CombineLoggedArrays failed on different array lengths.");
            }
            StringBuilder sb = new StringBuilder(@" ");
            
            for (int i = 0; i < dataRe.GetLength(0); i++)
            {
                string sign = "+";

                // A negative imaginary part already carries its "-", so no "+" is inserted before
                // it.
                if (dataIm[i].Trim().StartsWith("-"))
                {
                    sign = "";
                }

                sb.Append(dataRe[i].Trim().ToString() + sign + dataIm[i].Trim().ToString() + "i");
                if (i < dataRe.GetLength(0) - 1)
                {
                    sb.Append(", ");
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Strips braces, turns decimal commas written under some cultures into dots, then turns
        /// the single spaces between values into ", ". Example: "{ 0,1 0,2 }" becomes "0.1, 0.2".
        /// </summary>
        private string FormatRawLogArray(string data)
        {
            return data.Replace("{", "").Replace("}", "").Trim().Replace(',', '.').Replace(" ", ", ");
        }


        internal void PrepareParameters()
        {
            VariableSymbol vsBitShift, vsRounds;
            short bitshift = (short)0;
            short rounds = (short)1;
            
            // A lookup that throws in the application image sends both names to the
            // operating-system image; if that also throws, nothing is stored and the method
            // returns.
            try
            {
                vsBitShift = appFirmware.Variables["VX_bitshift_all"];
                vsRounds = appFirmware.Variables["rounds"];
            }
            catch
            {
                try
                {
                    vsBitShift = osFirmware.Variables["VX_bitshift_all"];
                    vsRounds = osFirmware.Variables["rounds"];
                }
                catch
                {
                    Console.Out.WriteLine("Error preparing parameters");

                    return;
                }
            }

            vsBitShift.Read(channel);
            vsRounds.Read(channel);
            
            try
            {
                // Unboxing to short succeeds only if Value holds exactly a short; any other boxed
                // type lands in the catch and leaves the parameters unset.
                bitshift = (short)vsBitShift.Value;
                rounds = (short)vsRounds.Value;
                // A zero round count is forced to 1 because every Calculate method divides by
                // rounds.
                if (rounds == 0)
                    rounds = 1;
            }
            catch
            {
                Console.Out.WriteLine("Error preparing parameters");

                return;
            }
            
            parameters["bitshift"] = bitshift;
            parameters["rounds"] = rounds;
            
            // Runs only after bitshift and rounds were stored, so the correction arrays always
            // come from the same PrepareParameters call.
            CalculateScaleFactor(channel, parameters);
        }
        /// <summary>
        /// single value logging
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="symb"></param>
        /// <param name="varInfo"></param>
        /// <param name="writer"></param>
        internal void LogSingleValue(Channel channel, VariableSymbol symb, LogInfo varInfo, TextWriter writer)
        {
            // The fresh read from the device is what the calculation delegate then sees through
            // symb.Value.
            symb.Read(channel);

            LogLine(writer, "\n%=========================");

            // The "%" prefix marks these lines for removal by RetrieveUsefulDataFromLog; the value
            // line itself has no prefix.
            if (varInfo.comment != "")
                LogString(writer, "\n%" + varInfo.comment);

            if (varInfo.varNameInLog != "")
                LogString(writer, "\n" + varInfo.varNameInLog + " = { ");
            else
                LogString(writer, "\n" + varInfo.varName + " = { ");

            try
            {
                // Index 0 is passed because a single-word symbol is still read through the array
                // casts in the Calculate methods.
                LogString(writer, varInfo.calculation(symb, 0, parameters));
            }
            catch
            {
                LogString(writer, "Unknown variable type");
            };

            // Ends the value line with "}" and starts the next "%" separator line, so the whole
            // "name = { value }" stays on one line.
            LogLine(writer, "}\n%=========================");
        }
        internal void LogString(TextWriter textWriter, string toLog)
        {
            textWriter.Write(toLog);
        }
        /// <summary>
        /// logging of array of values
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="symb"></param>
        /// <param name="varInfo"></param>
        /// <param name="writer"></param>
        internal void LogArrayValue(Channel channel, VariableSymbol symb, LogInfo varInfo, TextWriter writer)
        {
            symb.Read(channel);

            LogLine(writer, "\n%=========================");

            if (varInfo.comment != "")
                LogString(writer, "\n%" + varInfo.comment);

            if (varInfo.varNameInLog != "")
                LogString(writer, "\n" + varInfo.varNameInLog + " = { ");
            else
                LogString(writer, "\n" + varInfo.varName + " = { ");

            // Each element is followed by one space, which FormatRawLogArray later turns into the
            // ", " separator; a failing element writes its error marker in place of the number.
            for (int i = 0; i < symb.WordCount; i++)
            {
                try
                {
                    LogString(writer, varInfo.calculation(symb, i, parameters));
                    LogString(writer, " ");
                }
                catch
                {
                    LogString(writer, " ERR1.3 ");
                };
            }

            LogString(writer, "}\n%========================= ");
        }
        /// <summary>
        /// Looks up its six symbols only in the application image; a missing name throws here
        /// instead of falling back.
        /// </summary>
        internal void CalculateScaleFactor(Channel channel, Hashtable parameters)
        {
            VariableSymbol conjfsym = appFirmware.Variables["BL_DIRFILTERS_state"];

            VariableSymbol cfrmagsym = appFirmware.Variables["BL_MAG_state"];
            VariableSymbol cfrresym = appFirmware.Variables["BL_REP_state"];
            VariableSymbol cfrimsym = appFirmware.Variables["BL_IMP_state"];

            VariableSymbol sfresym = appFirmware.Variables["BL_fftFRe"];
            VariableSymbol sfimsym = appFirmware.Variables["BL_fftFIm"];


            conjfsym.Read(channel);
            cfrmagsym.Read(channel);
            cfrresym.Read(channel);
            cfrimsym.Read(channel);
            sfresym.Read(channel);
            sfimsym.Read(channel);

            // The results are stored in parameters so CalculateForFConjR and CalculateForF can
            // multiply each element by its matching factor.
            ArrayList correction4fconjr=this.CalculateCorrection4FConjR(conjfsym, cfrmagsym, cfrresym, cfrimsym);
            parameters["correction4fconjr"] = correction4fconjr;

            ArrayList correction4f=this.CalculateCorrection4F(conjfsym, sfresym, sfimsym);
            parameters["correction4f"] = correction4f;

        }


        /// <summary>
        /// For each element, the result is sqrt(a / (re² + im²)) with every raw word divided by
        /// 32767.0; a near-zero a gives 0. Example: a word 16384, re 8192, im 0 gives about 0.5 /
        /// 0.0625 = 8 and a factor of about 2.83.
        /// </summary>
        internal ArrayList CalculateCorrection4F(VariableSymbol symb1, VariableSymbol symb2, VariableSymbol symb3)
        {
            // Only the first two symbols' lengths are compared; mismatched lengths return null
            // rather than a list.
            if (symb1.WordCount != symb2.WordCount)
            {
                return null;
            }

            ArrayList corrections = new ArrayList();

            for (int i = 0; i < symb1.WordCount; i++)
            {
                // The cast requires symb.Value to be an int array; a short array throws
                // InvalidCastException here, unlike the short fallback in the Calculate methods.
                double a = ((int[])symb1.Value)[i] / 32767.0;

                double b = Math.Pow(((int[])symb2.Value)[i] / 32767.0, 2) + Math.Pow(((int[])symb3.Value)[i] / 32767.0, 2);

                if (FractionDataComparasionHelper.AlmostEqual(a, 0.0))
                {
                    corrections.Add(0.0);
                }
                else
                {
                    corrections.Add(Math.Pow(a / b, 0.5));
                }
            }

            return corrections;
        }


        internal ArrayList CalculateCorrection4FConjR(VariableSymbol symb1, VariableSymbol symb2, VariableSymbol symb3, VariableSymbol symb4)
        {
            if (symb1.WordCount != symb2.WordCount)
            {
                return null;
            }

            ArrayList corrections = new ArrayList();

            for (int i = 0; i < symb1.WordCount; i++)
            {
                // Same as CalculateCorrection4F except that the numerator is the product of the
                // first two scaled words. Example: 16384 and 16384 give about 0.25.
                double a = ((int[])symb1.Value)[i] / 32767.0 * (((int[])symb2.Value)[i] / 32767.0);

                double b = Math.Pow(((int[])symb3.Value)[i] / 32767.0, 2) + Math.Pow(((int[])symb4.Value)[i] / 32767.0, 2);

                if (FractionDataComparasionHelper.AlmostEqual(a, 0.0))
                {
                    corrections.Add(0.0);
                }
                else
                {
                    corrections.Add(Math.Pow(a / b, 0.5));
                }
            }

            return corrections;
        }


        /// <summary>
        /// Scales a raw word as value / rounds · 2^(2·bitshift) / 32767.0. Example: 1000 with
        /// rounds 2 and bitshift 3 gives 500 · 64 / 32767 ≈ 0.97659, printed with eleven decimals.
        /// </summary>
        internal string CalculateForConjs(VariableSymbol symb, int index, Hashtable parameters)
        {
            int bitshift, rounds;

            try
            {
                bitshift = System.Convert.ToInt32(parameters["bitshift"]);
                rounds = System.Convert.ToInt32(parameters["rounds"]);
            }
            catch
            {
                return " ERR1.1 ";
            }

            int value;
            try
            {
                // Tries an int array first and falls back to a short array, so either storage
                // width of the firmware variable is accepted; an index out of range also ends in
                // the error marker.
                value = ((int[])symb.Value)[index];
            }
            catch
            {

                try
                {
                    value = ((short[])symb.Value)[index];
                }
                catch
                {
                    return " ERR1.2 ";
                }
            }

            double a = value * 1.0 / rounds * System.Math.Pow(2, 2 * bitshift) / 32767.0;

            // F11 uses the current culture's decimal separator, which is why FormatRawLogArray
            // converts commas to dots.
            return a.ToString("F11");
        }

        internal string CalculateForFConjR(VariableSymbol symb, int index, Hashtable parameters)
        {
            int bitshift, rounds;

            try
            {
                bitshift = System.Convert.ToInt32(parameters["bitshift"]);
                rounds = System.Convert.ToInt32(parameters["rounds"]);
            }
            catch
            {
                return " ERR2.1 ";
            }

            int value;
            try
            {
                value = ((int[])symb.Value)[index];
            }
            catch
            {

                try
                {
                    value = ((short[])symb.Value)[index];
                }
                catch
                {
                    return " ERR2.2 ";
                }
            }

            double a;
            // Zero is returned directly, so a zero word never reads the correction list.
            if (value == 0)
            {
                a = 0.0;
            }
            else
            {
                // Same scaling as CalculateForConjs, then multiplied by this element's factor from
                // correction4fconjr, so the list must be at least as long as the symbol.
                a = value * 1.0 / rounds * System.Math.Pow(2, 2 * bitshift) / 32767.0 * (double)((ArrayList)parameters["correction4fconjr"])[index];
            }

            return a.ToString("F11");
        }

        internal string CalculateForF(VariableSymbol symb, int index, Hashtable parameters)
        {
            int bitshift, rounds;

            try
            {
                bitshift = System.Convert.ToInt32(parameters["bitshift"]);
                rounds = System.Convert.ToInt32(parameters["rounds"]);
            }
            catch
            {
                return " ERR2.1 ";
            }

            int value;
            try
            {
                value = ((int[])symb.Value)[index];
            }
            catch
            {
                try
                {
                    value = ((short[])symb.Value)[index];
                }
                catch
                {
                    return " ERR2.2 ";
                }
            }
            double a;
            if (value == 0)
            {
                a = 0.0;
            }
            else
            {
                // Uses 2^bitshift rather than 2^(2·bitshift), and the correction4f factor.
                // Example: 1000 with rounds 1, bitshift 2 and factor 2 gives 1000 · 4 / 32767 · 2
                // ≈ 0.24415.
                a = value * 1.0 / rounds * System.Math.Pow(2, bitshift) / 32767.0 * (double)((ArrayList)parameters["correction4f"])[index];
            }

            return a.ToString("F11");
        }

        /// <summary>
        /// Reads bitshift and rounds only to check that they convert, then prints the raw word
        /// unscaled; 42 gives "42.00000000000".
        /// </summary>
        internal string CalculateForArray(VariableSymbol symb, int index, Hashtable parameters)
        {
            int bitshift, rounds;

            try
            {
                bitshift = System.Convert.ToInt32(parameters["bitshift"]);
                rounds = System.Convert.ToInt32(parameters["rounds"]);
            }
            catch
            {
                return " ERR1.1 ";
            }

            int value;
            try
            {
                value = ((int[])symb.Value)[index];
            }
            catch
            {
                try
                {
                    value = ((short[])symb.Value)[index];
                }
                catch
                {
                    return " ERR1.2 ";
                }
            }

            double a = value;

            return a.ToString("F11");
        }
        /// <summary>
        /// Registers a variable only if its name is absent from the table and the name resolves in
        /// either firmware image; the looked-up symbol is used only to test whether the indexer
        /// throws. A duplicate name keeps the first LogInfo and ignores later ones.
        /// </summary>
        internal void AddVariableToLog(LogInfo logVar, Hashtable whichLog)
        {
            if (!whichLog.Contains(logVar.varName))
            {
                try
                {
                    VariableSymbol symbol1 = appFirmware.Variables[logVar.varName];
                    whichLog.Add(logVar.varName, logVar);
                }
                catch
                {
                    try
                    {
                        VariableSymbol symbol2 = osFirmware.Variables[logVar.varName];
                        whichLog.Add(logVar.varName, logVar);
                    }
                    catch
                    {
                        // A name found in neither image is reported on the console and skipped,
                        // which later surfaces as a missing key in GetCalibrationData.
                        Console.Out.WriteLine("In Adding Variable");
                        Console.Out.WriteLine("Cound't find variable {0} for logging", logVar.varName);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike LogString, this adds the writer's newline, which ends the current log line.
        /// </summary>
        internal void LogLine(TextWriter textWriter, string toLog)
        {
            textWriter.WriteLine(toLog);
        }
        #endregion
    }
}
