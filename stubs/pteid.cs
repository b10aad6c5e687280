// Stand-in for the Citizen Card middleware's .NET SDK together with the card reader and the card,
// which cannot be had here. Only the members that Program.cs calls. The card in the reader is the
// text file of Name=value lines named by the environment variable PTEID_CARD; the names are the
// getters' names less "get", plus AddressPin, AddressPinTries and Photo (an image file's path,
// relative to the card file's folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace pt.portugal.eid
{
    public class PTEID_ReaderSet
    {
        public static void initSDK() { }

        public static void releaseSDK() { }

        public static PTEID_ReaderSet instance()
        {
            return new PTEID_ReaderSet();
        }

        public PTEID_Reader getReader()
        {
            return new PTEID_Reader();
        }
    }

    public class PTEID_Reader
    {
        public PTEID_EIDCard getEIDCard()
        {
            string path = Environment.GetEnvironmentVariable("PTEID_CARD");
            if (!File.Exists(path))
                throw new IOException("No card in the reader");

            Dictionary<string, string> card = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    card[line.Substring(0, equals)] = line.Substring(equals + 1);
            }
            card["Photo"] = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), card["Photo"]);
            return new PTEID_EIDCard { card = card };
        }
    }

    public class PTEID_CardPart
    {
        internal Dictionary<string, string> card;
    }

    public class PTEID_EIDCard : PTEID_CardPart
    {
        public PTEID_EId getID() { return new PTEID_EId { card = card }; }
        public PTEID_Pins getPins() { return new PTEID_Pins { card = card }; }
        public PTEID_Address getAddr() { return new PTEID_Address { card = card }; }
    }

    public class PTEID_EId : PTEID_CardPart
    {
        public string getGivenName() { return card["GivenName"]; }
        public string getSurname() { return card["Surname"]; }
        public string getTaxNo() { return card["TaxNo"]; }
        public string getDocumentNumber() { return card["DocumentNumber"]; }
        public string getValidityEndDate() { return card["ValidityEndDate"]; }
        public string getGender() { return card["Gender"]; }
        public string getDateOfBirth() { return card["DateOfBirth"]; }
        public PTEID_Photo getPhotoObj() { return new PTEID_Photo(card["Photo"]); }
    }

    public class PTEID_Photo
    {
        private readonly string path;

        public PTEID_Photo(string path)
        {
            this.path = path;
        }

        public PTEID_ByteArray getphoto() { return new PTEID_ByteArray(File.ReadAllBytes(path)); }
    }

    public class PTEID_ByteArray
    {
        private readonly byte[] bytes;

        public PTEID_ByteArray(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] GetBytes() { return bytes; }
    }

    public class PTEID_Pins : PTEID_CardPart
    {
        // The card file holds the address PIN alone.
        public PTEID_Pin getPinByPinRef(uint pinRef) { return new PTEID_Pin { card = card }; }
    }

    public class PTEID_Pin : PTEID_CardPart
    {
        public const uint ADDR_PIN = 1;

        public uint getTriesLeft() { return uint.Parse(card["AddressPinTries"]); }

        /// <summary>
        /// A wrong PIN leaves AddressPinTries in the card file unchanged, so every failure reports
        /// the same count and the PIN never blocks, unlike a real card, whose counter drops with
        /// each wrong try; showDialog is ignored, and with AddressPinTries at 0 the unchecked
        /// subtraction wraps triesLeft to uint.MaxValue.
        /// </summary>
        public bool verifyPin(string pin, ref uint triesLeft, bool showDialog)
        {
            if (pin == card["AddressPin"])
                return true;
            triesLeft = getTriesLeft() - 1;
            return false;
        }
    }

    public class PTEID_Address : PTEID_CardPart
    {
        public string getStreetType() { return card["StreetType"]; }
        public string getStreetName() { return card["StreetName"]; }
        public string getBuildingType() { return card["BuildingType"]; }
        public string getDoorNo() { return card["DoorNo"]; }
        public string getFloor() { return card["Floor"]; }
        public string getSide() { return card["Side"]; }
        public string getPostalLocality() { return card["PostalLocality"]; }
        public string getZip4() { return card["Zip4"]; }
        public string getZip3() { return card["Zip3"]; }
    }
}
