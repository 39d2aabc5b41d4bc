using System;
using System.Collections.Generic;
using System.Linq;
using ReaderCommunication.ReaderInterop;

#nullable enable
namespace ReaderCommunication.ReaderInterop
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class NfcMessageStrings
    {
        private static System.Resources.ResourceManager? resourceMan;
        private static System.Globalization.CultureInfo? resourceCulture;

        internal NfcMessageStrings() { }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                    resourceMan = new System.Resources.ResourceManager("ReaderCommunication.ReaderInterop.NfcMessageStrings", typeof(NfcMessageStrings).Assembly);
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo? Culture { get => resourceCulture; set => resourceCulture = value; }

        public static string? CommunicationError => ResourceManager.GetString("CommunicationError", resourceCulture);
        public static string? CR95HF => ResourceManager.GetString("CR95HF", resourceCulture);
        public static string? FEIG => ResourceManager.GetString("FEIG", resourceCulture);
        public static string? FeigFlexG3HardwareName => ResourceManager.GetString("FeigFlexG3HardwareName", resourceCulture);
        public static string? FeigHandHeldG2HardwareName => ResourceManager.GetString("FeigHandHeldG2HardwareName", resourceCulture);
        public static string? FeigProximityG1HardwareName => ResourceManager.GetString("FeigProximityG1HardwareName", resourceCulture);
        public static string? IncorrectLength => ResourceManager.GetString("IncorrectLength", resourceCulture);
        public static string? IncorrectNumberOfBytes => ResourceManager.GetString("IncorrectNumberOfBytes", resourceCulture);
        public static string? ParameterError => ResourceManager.GetString("ParameterError", resourceCulture);
        public static string? ParserError => ResourceManager.GetString("ParserError", resourceCulture);
        public static string? PhilipsLCN9610HardwareName => ResourceManager.GetString("PhilipsLCN9610HardwareName", resourceCulture);
        public static string? PhilipsLCN9620HardwareName => ResourceManager.GetString("PhilipsLCN9620HardwareName", resourceCulture);
        public static string? PhilipsLCN9630HardwareName => ResourceManager.GetString("PhilipsLCN9630HardwareName", resourceCulture);
        public static string? ProtocolError => ResourceManager.GetString("ProtocolError", resourceCulture);
        public static string? SecurityError => ResourceManager.GetString("SecurityError", resourceCulture);
        public static string? StatusError => ResourceManager.GetString("StatusError", resourceCulture);
    }

    public class Reader
    {
        public static List<NfcReader> GetConnectedReadersList(bool useSupportedReadersOnly)
        {
            List<NfcReader> nfcReaders = DllImport.GetAvailableNfcReaders(useSupportedReadersOnly);
            return nfcReaders;
        }
    }

    public class ReaderPeripheralProperty : Common.IPeripheralProperty
    {
        public string? peripheralType { get; set; }
        public string? peripheralId { get; set; }
        public string? peripheralInterface { get; set; }
        public bool isSupported { get; set; }
        public string? readerType { get; set; }
    }

    public class PeripheralProperties
    {
        public readonly IPeripheral? _nfcPeripheral;

        public PeripheralProperties(string protocol)
        {
            if (protocol.ToLower().Trim().Equals(ResourceLoader.LookupString(30782)))
            {
                _nfcPeripheral = new NfcPeripheral();
            }
        }

        public IEnumerable<Common.IPeripheralProperty>? GetPeripheralTypes(bool unsupported)
        {
            return _nfcPeripheral!.GetPeripheralTypes(unsupported);
        }
    }
}

internal class NfcPeripheral : IPeripheral
{
    public IEnumerable<Common.IPeripheralProperty>? GetPeripheralTypes(bool unsupported)
    {
        try
        {
            List<NfcReader>? readers =
                Reader.GetConnectedReadersList(unsupported);

            if (readers?.Count == 0) return null;

            var peripheralPropertiesEnumerator =
                readers?.Select((NfcReader? reader) =>
                {
                    ReaderPeripheralProperty readerPeripheralProperty =
                        new()
                        {
                            peripheralType = reader?.ReaderName?.Trim(),
                            peripheralId = !string.IsNullOrEmpty(reader?.UniqueId)
                                ? reader!.UniqueId.Trim()
                                : reader?.ReaderName?.Trim(),
                            peripheralInterface = ResourceLoader.LookupString(30754)
                        };
                    string? readerName = reader?.ReaderName?.Trim().ToUpper();

                    if (readerName == ResourceLoader.LookupString(30758)
                        || readerName == ResourceLoader.LookupString(30766)
                        || readerName == ResourceLoader.LookupString(30934)
                        || readerName == ResourceLoader.LookupString(30942)
                        || readerName == ResourceLoader.LookupString(30918))
                    {
                        readerPeripheralProperty.isSupported = true;
                    }
                    else
                    {
                        readerPeripheralProperty.isSupported = false;
                    }

                    switch (reader?.Type)
                    {
                        case NfcReaderType.St:
                            readerPeripheralProperty.readerType = ResourceLoader.LookupString(30926);
                            break;
                        case NfcReaderType.Feig:
                            readerPeripheralProperty.readerType = ResourceLoader.LookupString(30963);
                            break;
                        case NfcReaderType.EnumEnd:
                            break;
                        case null:
                        default:
                            readerPeripheralProperty.readerType = ResourceLoader.LookupString(30966);
                            break;
                    }

                    return readerPeripheralProperty;
                });

            return peripheralPropertiesEnumerator?.ToList();
        }
        catch (Exception)
        {
            return null;
        }
    }
}
