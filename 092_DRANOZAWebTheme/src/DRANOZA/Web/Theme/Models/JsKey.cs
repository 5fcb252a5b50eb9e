/*
 * Carries one keyboard event's data: key and code strings, a numeric location, a repeat flag, four
 * modifier-key flags and an event type.
 */
namespace DRANOZA.Web.Theme.Models {
    public class JsKey
    {
        public string Key { get; set; }

        public string Code { get; set; }

        public int Location { get; set; }

        public bool Repeat { get; set; }

        public bool CtrlKey { get; set; }

        public bool ShiftKey { get; set; }

        public bool AltKey { get; set; }

        public bool MetaKey { get; set; }

        public string Type { get; set; }
    }
}
