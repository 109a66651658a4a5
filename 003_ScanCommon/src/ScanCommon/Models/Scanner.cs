/*
 * Describes a configured scanner and raises StatusChanged only when State actually changes.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.EventArgs;

namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// A scanner known to the Scan Service.
    /// </summary>
    public class Scanner
    {
        private ScannerStatus _state;

        public int Id { get; set; }

        public string Name { get; set; }

        public ScannerStatus State
        {
            get
            {
                return _state;
            }

            set
            {
                if (_state != value)
                {
                    _state = value;
                    // Raised after the field is set, so handlers read the new State through the
                    // args' Scanner. Setting the same value again raises nothing.
                    StatusChanged?.Invoke(this, new ScannerStatusChangedEventArgs { Scanner = this });
                }
            }
        }

        /// <summary>
        /// Kept out of XML and JSON so handlers are not serialized. Because this is a plain
        /// delegate property rather than an event, assigning it replaces all earlier handlers.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public EventHandler<ScannerStatusChangedEventArgs> StatusChanged { get; set; }
    }
}
