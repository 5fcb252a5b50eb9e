using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Contains methods to save the MOMS data to a file in a MATLAB format (.m).
    /// </summary>
    public class MatLabFileHandler
    {
        /// <summary>
        /// Default data path.
        /// </summary>
        private const string path = @"C:\MOMS_Data\";
        
        /// <summary>
        /// Gets the file path and name.
        /// </summary>
        /// <value>The file path and name.</value>
        public string FilePathAndName
        {
            get { return filePath; }
        }
        
        /// <summary>
        /// Path and name of the file.
        /// </summary>
        private string filePath;
        
        /// <summary>
        /// Holds the data thas was added by the AddMeasrumentData method.
        /// </summary>
        private StringBuilder rawData;

        /// <summary>
        /// The data that was imported from the MATLAB file format.
        /// </summary>
        private MatLabImportData importFromMatLab;

        private DirectionalityCalibrationSetup dcSetup;

        /// <summary>
        /// Initializes a new instance of the <see cref="MatLabFileHandler"/> class.
        /// </summary>
        /// <param name="setup">The setup to use during and after the calibration.</param>
        public MatLabFileHandler(DirectionalityCalibrationSetup setup)
        {
            // The setup must be stored before GenerateFilename runs, because the file name is
            // built from its form factor and sample frequency.
            dcSetup = setup;
            GenerateFilename();
            this.rawData = new StringBuilder();
            importFromMatLab = new MatLabImportData();
        }

        /// <summary>
        /// Generates the filename and path.
        /// </summary>
        private void GenerateFilename()
        {
            this.filePath = MatLabFileHandler.path;
            // With a null setup the path stays the bare default directory with no file name, and
            // WriteHeader would later fail when it reads from the setup.
            if (dcSetup != null)
            {
                // For example, a form factor of "BTE" at 16000 gives "MOMS_BTE_FS16000.m" inside
                // the default directory.
                this.filePath = this.filePath + "MOMS_" + dcSetup.FormFactor + "_FS" + dcSetup.SampleFrequency.ToString() + ".m";
            }
        }

        /// <summary>
        /// Saves all data to a file.
        /// </summary>
        public void SaveToFile()
        {
            // The header must be written first, because WriteHeader swaps the buffer for header
            // plus measurement data, and SaveFile writes whatever the buffer then holds.
            WriteHeader();
            SaveFile();
        }

        /// <summary>
        /// Adds measurment data to the internal buffer.
        /// </summary>
        /// <param name="data">The data.</param>
        public void AddMeasurmentData(string data)
        {
            // Each call adds one line, and nothing is written to disk until SaveToFile runs.
            this.rawData.AppendLine(data);
        }

        /// <summary>
        /// Writes the header.
        /// </summary>
        private void WriteHeader()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("%##########################################################################");
            sb.AppendLine("% ");
            sb.AppendLine("% Monaural Microphone Spectra (MOMS) database file");
            sb.AppendLine("% ");
            sb.AppendLine("% This database contains the magnitude spectra of the dc-filtered front and rear-matched microphone");
            sb.AppendLine("% and the cross-spectrum of the dc-filtered front and rear-matched microphone from different angles.");
            sb.AppendLine("% ");
            sb.AppendLine("% The application in the device performs the dc-filtereing, the microphone matching on");
            sb.AppendLine("% the rear microphone and calculates the appropriate spectra.");
            sb.AppendLine("% ");
            sb.AppendLine("% The MOMS have been measured with the following application in the device, which performs the dc-filtereing,");
            sb.AppendLine("% the microphone matching on the rear microphone and that calculates the appropriate spectra.");
            sb.AppendLine("% ");
            sb.AppendLine("%                                        f          f(w)");
            sb.AppendLine("%  frontinput 0|-->DCF--> FMMpardel----------> FFT ------> auto&cross ----> f(w)f(w)*, r(w)r(w)*, f(w)r(w)* ---> LP");
            sb.AppendLine("%                                                              ^");
            sb.AppendLine("%                                        r          r(w)       |");
            sb.AppendLine("%  rearinput  0|-->DCF--> FMM  ----> *2 -----> FFT ------------|");
            sb.AppendLine("% ");
            sb.AppendLine("% The front mic is DC-filtered and delayed by FMMpardel samples to synchronize with the FMM filter.");
            sb.AppendLine("% Then an FFT is performed on this signal.");
            sb.AppendLine("% The rear mic is DC-filtered, filtered by the microphone matching filter FMM and is multiplied by 2 because");
            sb.AppendLine("% the FMM numerator coefficients stored in the eeprom are the true ones times 0.5.");
            sb.AppendLine("% Then an FFT is performed on this signal.");
            sb.AppendLine("% The FFT outputs are auto- and cross correlated to give f(w)f(w)*, r(w)r(w)*, f(w)r(w)*.");
            sb.AppendLine("% These values are then low-passed to give their average values.");
            sb.AppendLine("% ");
            // The sample frequency is read from the setup, so a null setup throws here.
            sb.AppendLine("% The sampling frequency for this configuration was set to " + dcSetup.SampleFrequency.ToString() + ". The DC filter had a forgetting factor of 0.01");
            sb.AppendLine("% The FFT is a 128-SFFT using 56 new samples, 32 overlap, 40 (symmetrically) padded zeros");
            sb.AppendLine("% and a Hamming window.");
            sb.AppendLine("% The time constant of the spectra low-pass filter is such that it averages over 15 seconds.");
            sb.AppendLine("fsamp       = " + dcSetup.SampleFrequency.ToString() + ";                                 % Sampling frequency");
            sb.AppendLine("DCRenable   =   1;                                   % DC removal enable");
            sb.AppendLine("DCff        = 0.010;                                 % DC removal forgetting factor");
            sb.AppendLine("fftsize     = 128;                                   % FFT size");
            // With fftsize 128 this gives 64 - 8 = 56 new samples and 32 + 8 = 40 overlap, the
            // same figures the comment above states.
            sb.AppendLine("blocklength = fftsize/2 - fftsize/16;                % FFT new samples");
            sb.AppendLine("sampoverlap = fftsize/4 + fftsize/16;                % FFT overlap");
            sb.AppendLine("sampzeropad = fftsize/4;                        % FFT overlap and zeropadding");
            sb.AppendLine("fftwin      = hanning(blocklength+sampoverlap);      % FFT window");
            sb.AppendLine("omega       = [0:(2*pi)/fftsize:pi-(2*pi)/fftsize];  % FFT frequencies");
            sb.AppendLine("ffttillpi   = 1:fftsize/2;                           % FFT bins: only use bin 0 till 63 (0 till and not including pi)");
            sb.AppendLine("fftnrsecav  = 15;                                    % Time over which the fft is averaged");
            sb.AppendLine("%##########################################################################");
            sb.AppendLine("");
            sb.AppendLine("%##########################################################################");
            sb.AppendLine("% Device numbers on which MOMS have been measured.");
            sb.AppendLine("%##########################################################################");
            sb.AppendLine("");
            // Only one device is recorded, so the data keys below use the suffix _1.
            sb.AppendLine("momsMeasDeviceNumbers = [ 1 ]; % We allow only for one measurement in this PC implementation");
            sb.AppendLine("");
            sb.AppendLine("%##########################################################################");
            sb.AppendLine("% MOMS data for device number 1.");
            sb.AppendLine("%##########################################################################");
            sb.AppendLine("");
            sb.AppendLine("momsMeasurementDate_1 = '" + DateTime.Now.ToString("dd-MM-yyyy") + "'; % Time: " + DateTime.Now.ToShortTimeString());
            sb.AppendLine("momsTestSubject_1     = '" + dcSetup.Setup + "';");
            sb.AppendLine("momsAngleStepSize_1   = " + dcSetup.AngleStepsize.ToString() + ";");

            // The measurement lines follow the header, and the buffer is then replaced by the
            // combined text. Calling SaveToFile a second time would therefore put a second header
            // in front of the first.
            sb.Append(rawData.ToString());
            rawData = sb;
        }

        /// <summary>
        /// Saves the file raw data to file.
        /// </summary>
        private void SaveFile()
        {
            // An existing file is renamed, not overwritten, using a date and time stamp. Because
            // "hh" is a 12-hour clock, two saves twelve hours apart on the same day get the same
            // backup name.
            if (File.Exists(filePath))
            {
                string backupfilePath = Path.ChangeExtension(filePath, DateTime.Now.ToString("yyyy.MM.dd") + "@" + DateTime.Now.ToString("hh.mm.ss") + ".m");
                File.Move(filePath, backupfilePath);
            }
            else if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The writer is opened in overwrite mode. It is not in a using block, so an exception
            // during the write leaves the file open.
            StreamWriter sw = new StreamWriter(filePath, false); // Don't append mode
            sw.Write(rawData.ToString());
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Loads the file of the specific path or from the default path
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        public void LoadFile(string filename)
        {
            string path = Path.GetDirectoryName(filename);
            // A bare file name with no directory part is looked up in the default data directory.
            // Any other path is used as given.
            if (path == string.Empty)
            {
                path = MatLabFileHandler.path + filename;
            }
            else
            {
                path = filename;
            }
            if (!File.Exists(path))
            {
                throw new DirectionalityCalibrationException("File does not exist.");
            }

            string text;
            StreamReader sr = new StreamReader(path);
            try
            {
                sr.BaseStream.Seek(0, SeekOrigin.Begin);

                while ((!sr.EndOfStream))
                {
                    text = sr.ReadLine();
                    // ReadLine cannot return null while EndOfStream is false, so Trim is safe
                    // here.
                    text = text.Trim();
                    // Lines of two characters or fewer and lines starting with "//" are skipped.
                    // MATLAB comments starting with "%" are not skipped, and reach the parser.
                    if (text != null && text.Length > 2 && !text.StartsWith("//"))
                    {
                        KeyValuePair<string, string> pair = RawImportOfKey(text);
                        // Keys are added with Dictionary.Add, so a repeated key that holds a value
                        // throws, while a repeated line with no "=" is kept only once. Loading twice
                        // into the same handler also throws, because earlier keys are kept.
                        if (pair.Value.Length > 0 || importFromMatLab.Data == null || !importFromMatLab.Data.ContainsKey(pair.Key))
                        {
                            importFromMatLab.Add(pair.Key, pair.Value);
                        }
                    }
                }
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Gets the import value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string GetImportValue(string key)
        {
            // Unknown keys are reported through the calibration exception rather than
            // KeyNotFoundException.
            if (importFromMatLab != null && importFromMatLab.Data.ContainsKey(key))
            {
                return importFromMatLab.Data[key];
            }
            else
            {
                throw new DirectionalityCalibrationException("Key was not found in collection.");
            }
        }

        /// <summary>
        /// Gets the import data.
        /// </summary>
        /// <returns></returns>
        public MatLabImportData GetImportData()
        {
            return importFromMatLab;
        }

        /// <summary>
        /// Raws the import of key.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns></returns>
        private KeyValuePair<string, string> RawImportOfKey(string rawData)
        {
            // Only the first "=" separates the name from the value. The value ends at the first
            // ";", so any trailing "% comment" is dropped. For example, "fftsize = 128; % FFT
            // size" gives the pair ("fftsize", "128").
            string[] splits = rawData.Split('=');
            string key = "";
            // A line with no "=" becomes a key holding the whole line, paired with an empty value.
            if (splits.Length >= 2)
            {
                key = splits[1];
                key = key.Split(';')[0].Trim();
            }

            return new KeyValuePair<string, string>(splits[0].Trim(), key);
        }
    }

    /// <summary>
    /// Holds specific MatLab data imported from a file.
    /// </summary>
    public class MatLabImportData
    {
        public Dictionary<string, string> Data;

        public MatLabImportData()
        {
            Data = new Dictionary<string, string>();
        }

        public void Add(string key, string data)
        {
            // Data is a public field, so it can be set to null from outside. When it is null, Add
            // silently drops the entry.
            if (Data != null)
            {
                Data.Add(key, data);
            }
        }
    }
}
