/*
 * Reads a Portuguese citizen card through the pteid SDK and writes its holder data to cc_info.txt
 * and its photo to cc_picture.jpg in the folder named by the first argument. The second argument
 * is the address PIN. The SDK is initialised before any card access and released on both the
 * normal and the error path. Any exception replaces the text file's content with an error message.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;

namespace LeitorCC
{
    class Program
    {
        private static string folder;
        private static string addresspin;
        public static void Main(string[] args)
        {
            try
            {
                folder = "";
                addresspin = "";
                // With no arguments the program returns before the SDK is initialised, so nothing
                // is written and there is nothing to release.
                if (args.Length != 0)
                {
                    folder = args[0];
                    addresspin = args[1];
                }
                else
                {
                    return;
                }

                pt.portugal.eid.PTEID_ReaderSet.initSDK();

                string sfile;

                pt.portugal.eid.PTEID_EId id_data = pt.portugal.eid.PTEID_ReaderSet.instance()
                                                                     .getReader().getEIDCard().getID();
                id_data.getGivenName();
                id_data.getDocumentNumber();

                // The fixed line order is full name, tax number, document number, validity end
                // date, gender and date of birth, each ending in a newline.
                sfile = string.Format("{0} {1}", id_data.getGivenName(), id_data.getSurname()) + Environment.NewLine
                        + string.Format("{0}", id_data.getTaxNo()) + Environment.NewLine
                        + string.Format("{0}", id_data.getDocumentNumber()) + Environment.NewLine
                        + string.Format("{0}", id_data.getValidityEndDate()) + Environment.NewLine
                        + string.Format("{0}", id_data.getGender()) + Environment.NewLine
                        + string.Format("{0}", id_data.getDateOfBirth()) + Environment.NewLine;

                pt.portugal.eid.PTEID_EIDCard card_address = pt.portugal.eid.PTEID_ReaderSet
                                                                           .instance().getReader().getEIDCard();
                // verifyPin writes the remaining tries into this ref variable.
                uint triesLeft = uint.MaxValue;

                pt.portugal.eid.PTEID_Pin PIN_address = card_address.getPins().getPinByPinRef(pt.portugal.eid.PTEID_Pin.ADDR_PIN);

                // The PIN is tried only when all three tries are left. Otherwise the address is
                // left out, but the identity lines and photo are still saved.
                if (PIN_address.getTriesLeft() == 3)
                {
                    if (PIN_address.verifyPin(addresspin, ref triesLeft, true))
                    {
                        pt.portugal.eid.PTEID_Address address = card_address.getAddr();

                        // The address adds a street line, the postal locality, and the postcode
                        // joined by a dash, for example 1000 and 100 give 1000-100.
                        sfile = sfile + string.Format("{0} {1} {2} {3} {4} {5}", address.getStreetType(),
                            address.getStreetName(), address.getBuildingType(), address.getDoorNo(), address.getFloor(),
                            address.getSide()) + Environment.NewLine
                            + string.Format("{0}", address.getPostalLocality()) + Environment.NewLine
                            + string.Format("{0}-{1}", address.getZip4(), address.getZip3());
                    }
                }

                File.WriteAllText(folder + "\\cc_info.txt", sfile, Encoding.Default);
                Console.WriteLine(string.Format("Data saved at: {0}", folder + "\\cc_info.txt"));

                // The card's photo bytes are decoded into an Image before saving.
                Image img = Image.FromStream(new MemoryStream(id_data.getPhotoObj().getphoto().GetBytes()));
                string fl = Path.Combine(folder, "cc_picture.jpg");
                img.Save(fl);
                Console.WriteLine(string.Format("Picture saved at: {0}", fl));

                pt.portugal.eid.PTEID_ReaderSet.releaseSDK();
            }
            catch (Exception e)
            {
                // The error text overwrites any data written earlier.
                File.WriteAllText(folder + "\\cc_info.txt", "ERROR: Unexpected error: " + e.Message);
                pt.portugal.eid.PTEID_ReaderSet.releaseSDK();
                return;
            }
        }
    }
}
