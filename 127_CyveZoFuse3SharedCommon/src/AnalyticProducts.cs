/*
 * Holds product names as string constants, so that analytics code compares and records one fixed
 * spelling. Most values come from nameof and equal the field name exactly. A few need spaces or a
 * dot, so they are written as literals, and their text then differs from the field name.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class AnalyticProducts
    {
        /// <summary>
        /// nameof makes the value the field's own identifier, so renaming a field also changes the
        /// string stored or compared elsewhere.
        /// </summary>
        public const string Accusoft = nameof(Accusoft);
        public const string Affinity = nameof(Affinity);
        public const string AkuWin = nameof(AkuWin);
        /// <summary>
        /// nameof keeps the case as written, so this value is all upper case; an ordinal comparison
        /// against differently cased text would not match.
        /// </summary>
        public const string AMPAREX = nameof(AMPAREX);
        public const string Telriria = nameof(Telriria);
        public const string Asego = nameof(Asego);
        public const string Prinovan = nameof(Prinovan);
        public const string Auditbase = nameof(Auditbase);
        public const string Avant = nameof(Avant);
        public const string RalraTec = nameof(RalraTec);
        public const string BelConnect = nameof(BelConnect);
        public const string Obrirex = nameof(Obrirex);
        public const string GartaVan = nameof(GartaVan);
        public const string Bluprint = nameof(Bluprint);
        public const string Callisto = nameof(Callisto);
        public const string Clinenea = nameof(Clinenea);
        public const string Alreza = nameof(Alreza);
        public const string CounselEAR = nameof(CounselEAR);
        public const string Bellera = nameof(Bellera);
        public const string Equinox = nameof(Equinox);
        public const string Euronet = nameof(Euronet);
        /// <summary>
        /// Spaces can't appear in an identifier, so this value is a literal and differs from its
        /// field name.
        /// </summary>
        public const string FittingWizard = "Fitting Wizard";
        public const string FOX = nameof(FOX);
        public const string Goal = nameof(Goal);
        public const string HearAware = nameof(HearAware);
        public const string Interacoustics = nameof(Interacoustics);
        public const string Fenvora = nameof(Fenvora);
        public const string IOM = nameof(IOM);
        public const string IPN = nameof(IPN);
        public const string Mitano = nameof(Mitano);
        public const string Medusa = nameof(Medusa);
        /// <summary>
        /// These two values differ only by the dot, so text matching one will not match the other.
        /// </summary>
        public const string MicrosoftDotNet = "Microsoft .Net";
        public const string MicrosoftNet = "Microsoft Net";
        public const string GARRADEX = nameof(GARRADEX);
        public const string Noah = nameof(Noah);
        public const string OTObase = nameof(OTObase);
        public const string ZalriVio = nameof(ZalriVio);
        public const string Pragma = nameof(Pragma);
        public const string Primus = nameof(Primus);
        public const string CyveZo = nameof(CyveZo);
        public const string SimplyHearing = "Simply Hearing";
        public const string DorriDor = nameof(DorriDor);
        public const string Strato = nameof(Strato);
        public const string Studio = nameof(Studio);
        public const string Syscle = nameof(Syscle);
        public const string TIMSAudiology = "TIMS Audiology";
        public const string Unity = nameof(Unity);
        public const string WinIPRO = nameof(WinIPRO);
    }
}
