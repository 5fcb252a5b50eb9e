using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Anonymization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingDataSerializable;
using CyveZo.XPlatform.PatientDataSerializable;
using DRANOZA.DataPlatform.Anonymizer;
using DRANOZA.DataPlatform.Models;
using Xunit;
using Patient = CyveZo.Fuse2.Domain.Patient;

namespace Fuse3.Tests
{
    public class AnonymizationTests
    {
        [Fact]
        public void PatientAndFitting_MappedThroughTheProfiles_LeaveOnlyHashedIdentifiers()
        {
            // As AnonymizationService maps the session's patient and active product, then hands
            // them to the anonymizer.
            var mapper = AnonymizationService.CreateMapper();
            var patient = new Patient(PatientType.StandAlone, "P-17", "Dr. Who", 17, Guid.NewGuid(), "Ann", "", "Lee", "1 Road", "", "", "Town", "", "1234",
                new DateTime(1950, 3, 1), 2, null, "ann@example.org", "555-1234", "notes", null);
            var serializable = mapper.Map<PatientSerializable>(patient);
            Assert.Equal(("P-17", new DateTime(1950, 3, 1)), (serializable.PatientNumber, serializable.BirthDate));

            // The session's audiogram, its curves made as the program makes them; one threshold masked.
            var audiogram = new Audiogram(EarSide.Left);
            audiogram.AirConduction[1000] = 40;
            audiogram.AirConduction.CurvePoints.Add(new AudiogramPoint(4000, 65, true, false));
            var request = new DataAnonymizer().Anonymize(serializable, new List<JallerixAudiogram> { new JallerixAudiogram { HearingInstrumentId = "HI-1", PayLoadContent = audiogram } });

            Assert.Matches("^[0-9A-F]{64}$", request.Patient.JallerixPatientId);
            
            Assert.Equal(new DateTime(1950, 3, 1), request.Patient.BirthDate);
            Assert.Equal(GenderType.Female, request.Patient.Gender);
            var points = Assert.Single(request.Audiograms).PayLoadContent.AirConduction.CurvePoints;
            Assert.Equal(new[] { (1000, 40.0, false), (4000, 65.0, true) }, points.Select(p => ((int)p.Frequency, p.Intensity, ((AudiogramPoint)p).IsMasked)));

            var fitting = new RftSetting { HearingInstrumentId = "HI-1", SerialNumber = "1600800001", PayLoadContent = mapper.Map<ActiveProductSerializable>(new ActiveProduct()) };
            var anonymized = new DataAnonymizer().Anonymize(fitting);
            Assert.NotNull(anonymized.PayLoadContent);
            Assert.NotEqual("HI-1", anonymized.HearingInstrumentId);
        }
    }
}
