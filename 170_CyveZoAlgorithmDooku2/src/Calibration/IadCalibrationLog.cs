/*
 * Collects measurement text lines and writes them, behind a fixed MATLAB-style header, to a .m
 * script file under a fixed directory. The constructor fixes the file name from the setup's form
 * factor and sample frequency. AddMeasurementData appends lines in memory, and SaveToFile first
 * prepends the header and then writes everything out in one go. An existing file of the same name
 * is renamed aside with a timestamp rather than overwritten.
 */
using System.Text;
using System;
using System.IO;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Nothing reaches disk until SaveToFile; lines added before that call live only in _rawData.
    /// </summary>
    internal class IadCalibrationLog
    {
        /// <summary>
        /// The path.
        /// </summary>
        private const string Path = @"C:\MOMS_Data\";
        /// <summary>
        /// The file path.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// The raw data.
        /// </summary>
        private StringBuilder _rawData;
        /// <summary>
        /// The setup
        /// </summary>
        private readonly DirectionalityCalibrationSetup _dcSetup;

        public IadCalibrationLog(DirectionalityCalibrationSetup setup)
        {
            _dcSetup = setup;
            // GenerateFilename runs only here, so the target path stays fixed for the instance's
            // lifetime even if the setup's values change later.
            GenerateFilename();
            _rawData = new StringBuilder();
        }

        /// <summary>
        /// Gets the file path and name.
        /// </summary>
        /// <value>The file path and name.</value>
        public string FilePathAndName
        {
            get { return _filePath; }
        }

        /// <summary>
        /// Generates the filename.
        /// </summary>
        private void GenerateFilename()
        {
            _filePath = Path;
            if (_dcSetup != null)
            {
                // Example: form factor X and sample frequency 16000 give MOMS_X_FS16000.m in the
                // data directory; with a null setup the path is only the directory itself.
                _filePath += "MOMS_" + _dcSetup.FormFactor + "_FS" + _dcSetup.SampleFrequency + ".m";
            }
        }

        /// <summary>
        /// Saves to file.
        /// </summary>
        public void SaveToFile()
        {
            // Order matters: WriteHeader replaces _rawData with header plus data, and SaveFile
            // writes whatever _rawData holds, so each call prepends a fresh header to what is
            // already there.
            WriteHeader();
            SaveFile();
        }

        /// <summary>
        /// Adds the measurement data.
        /// </summary>
        /// <param name="data">The data string.</param>
        public void AddMeasurementData(string data)
        {
            // AppendLine adds the platform newline after each string, so each call contributes at
            // least one line to the output.
            _rawData.AppendLine(data);
        }

        /// <summary>
        /// Writes the header.
        /// </summary>
        private void WriteHeader()
        {
            // The header is a MATLAB script fragment: lines starting with % are comments, and the
            // remaining lines are assignments executed when the file is run.
            var header = new StringBuilder();

            header.AppendLine(@"%##########################################################################");
            header.AppendLine(@"% ");
            header.AppendLine(@"% Monaural Microphone Spectra (MOMS) database file");
            header.AppendLine(@"% ");
            header.AppendLine(@"% This database contains the magnitude spectra of the dc-filtered front and rear-matched microphone");
            header.AppendLine(@"% and the cross-spectrum of the dc-filtered front and rear-matched microphone from different angles.");
            header.AppendLine(@"% ");
            header.AppendLine(@"% The application in the device performs the dc-filtereing, the microphone matching on");
            header.AppendLine(@"% the rear microphone and calculates the appropriate spectra.");
            header.AppendLine(@"% ");
            header.AppendLine(@"% The MOMS have been measured with the following application in the device, which performs the dc-filtereing,");
            header.AppendLine(@"% the microphone matching on the rear microphone and that calculates the appropriate spectra.");
            header.AppendLine(@"% ");
            header.AppendLine(@"%                                        f          f(w)");
            header.AppendLine(@"%  frontinput 0|-->DCF--> FMMpardel----------> FFT ------> auto&cross ----> f(w)f(w)*, r(w)r(w)*, f(w)r(w)* ---> LP");
            header.AppendLine(@"%                                                              ^");
            header.AppendLine(@"%                                        r          r(w)       |");
            header.AppendLine(@"%  rearinput  0|-->DCF--> FMM  ----> *2 -----> FFT ------------|");
            header.AppendLine(@"% ");
            header.AppendLine(@"% The front mic is DC-filtered and delayed by FMMpardel samples to synchronize with the FMM filter.");
            header.AppendLine(@"% Then an FFT is performed on this signal.");
            header.AppendLine(@"% The rear mic is DC-filtered, filtered by the microphone matching filter FMM and is multiplied by 2 because");
            header.AppendLine(@"% the FMM numerator coefficients stored in the eeprom are the true ones times 0.5.");
            header.AppendLine(@"% Then an FFT is performed on this signal.");
            header.AppendLine(@"% The FFT outputs are auto- and cross correlated to give f(w)f(w)*, r(w)r(w)*, f(w)r(w)*.");
            header.AppendLine(@"% These values are then low-passed to give their average values.");
            header.AppendLine(@"% ");
            // The sample frequency is inserted from the setup here and again in fsamp, while the
            // DC forgetting factor and FFT description are fixed text.
            header.AppendLine(@"% The sampling frequency for this configuration was set to " + _dcSetup.SampleFrequency + ". The DC filter had a forgetting factor of 0.01");
            header.AppendLine(@"% The FFT is a 128-SFFT using 56 new samples, 32 overlap, 40 (symmetrically) padded zeros");
            header.AppendLine(@"% and a Hamming window.");
            header.AppendLine(@"% The time constant of the spectra low-pass filter is such that it averages over 15 seconds.");
            header.AppendLine(@"fsamp       = " + _dcSetup.SampleFrequency + @";                                 % Sampling frequency");
            header.AppendLine(@"DCRenable   =   1;                                   % DC removal enable");
            header.AppendLine(@"DCff        = 0.010;                                 % DC removal forgetting factor");
            header.AppendLine(@"fftsize     = 128;                                   % FFT size");
            // With fftsize 128 the formulas give blocklength 56, sampoverlap 40 and sampzeropad
            // 32, so the window covers 96 samples.
            header.AppendLine(@"blocklength = fftsize/2 - fftsize/16;                % FFT new samples");
            header.AppendLine(@"sampoverlap = fftsize/4 + fftsize/16;                % FFT overlap");
            header.AppendLine(@"sampzeropad = fftsize/4;                        % FFT overlap and zeropadding");
            header.AppendLine(@"fftwin      = hanning(blocklength+sampoverlap);      % FFT window");
            // omega runs from 0 in steps of 2*pi/128 up to pi minus one step, giving 64
            // frequencies that match the 64 bins in ffttillpi.
            header.AppendLine(@"omega       = [0:(2*pi)/fftsize:pi-(2*pi)/fftsize];  % FFT frequencies");
            header.AppendLine(@"ffttillpi   = 1:fftsize/2;                           % FFT bins: only use bin 0 till 63 (0 till and not including pi)");
            header.AppendLine(@"fftnrsecav  = 15;                                    % Time over which the fft is averaged");
            header.AppendLine(@"%##########################################################################");

            header.AppendLine(@"");
            header.AppendLine(@"%##########################################################################");
            header.AppendLine(@"% Device numbers on which MOMS have been measured.");
            header.AppendLine(@"%##########################################################################");
            header.AppendLine(@"");
            header.AppendLine(@"momsMeasDeviceNumbers = [ 1 ]; % We allow only for one measurement in this PC implementation");
            header.AppendLine(@"");
            header.AppendLine(@"%##########################################################################");
            header.AppendLine(@"% MOMS data for device number 1.");
            header.AppendLine(@"%##########################################################################");
            header.AppendLine(@"");
            // The date is written in day-month-year form, and the time, whose format depends on
            // the current culture, goes into a trailing comment.
            header.AppendLine(@"momsMeasurementDate_1 = '" + DateTime.Now.ToString(@"dd-MM-yyyy") + @"'; % Time: " + DateTime.Now.ToShortTimeString());
            header.AppendLine(@"momsTestSubject_1     = '" + _dcSetup.Setup + @"';");
            header.AppendLine(@"momsAngleStepSize_1   = " + _dcSetup.AngleStepsize + @";");


            // Appending the collected data and then replacing _rawData leaves one builder holding
            // the header followed by the measurements.
            header.Append(_rawData);
            _rawData = header;
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        private void SaveFile()
        {
            if (File.Exists(_filePath))
            {
                // ChangeExtension swaps the .m for the timestamp plus .m, so MOMS_X_FS16000.m
                // becomes MOMS_X_FS16000.<date>@<time>.m; hh is the 12-hour clock, so the stamp
                // carries no AM/PM marker.
                var newPath = System.IO.Path.ChangeExtension(_filePath, DateTime.Now.ToString(@"yyyy.MM.dd") + "@" + DateTime.Now.ToString(@"hh.mm.ss") + ".m");
                File.Move(_filePath, newPath);
            }
            else if (!Directory.Exists(Path))
            {
                // Reached only when the file does not exist; if it did exist, its directory
                // already exists.
                Directory.CreateDirectory(Path);
            }

            // Passing false overwrites any file at the path; after the rename above there is none,
            // so a new file is created.
            var file = new System.IO.StreamWriter(_filePath, false);
            file.Write(_rawData.ToString());
            file.Flush();
            file.Close();
        }
    }
}
