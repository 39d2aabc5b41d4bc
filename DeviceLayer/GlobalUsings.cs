global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.IO;
global using System.Threading.Tasks;
global using Newtonsoft.Json;
global using System.Data;

global using DeviceApplication;
global using DeviceLine;
global using CommunicationLayer;
global using DTClassLibrary;
global using DeviceCommands.UNION_LIB;
global using PN7150_Eeprom_Lib;
global using Itm.NfcTool.Ndef.Types;
global using ReaderCommunication;
global using static DeviceLayer.RsspObject;

// se agregan usos globales de otras librerias
global using static DeviceCommands.UNION_LIB.Enums;
global using static DeviceLayer.RsspModels;

// se agrega para tener acceso a control de librería
global using IniParserNs;
