/*
 * Loads an NF-e XML file and checks the XML digital signature of its first NFe element, exposed to
 * COM clients through a dispatch interface. ValidarAssinaturaDigNFe reads the file, shows a
 * message box if loading fails or no NFe tag exists, and otherwise hands the matching elements to
 * CheckSignatureNFe. That helper verifies the first Signature inside the element with the public
 * key of the first certificate in its KeyInfo, and its failure paths return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MUValidarAssinaturaNFe
{
    [Guid("4cabe0ed-3ca2-4354-afc1-b9fb7fb474a3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMUValidarAssinaturaNFe
    {
        [DispId(1)]
        bool ValidarAssinaturaDigNFe(string fileNFe);
    }

    [Guid("982a7317-efd5-46a5-b3ce-8792b588680d")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("MUValidarAssinaturaNFe")]
    public class MUValidarAssinaturaNFe : IMUValidarAssinaturaNFe
    {
        public bool ValidarAssinaturaDigNFe(string fileNFe)
        {
            XmlDocument doc = new XmlDocument();
            // Whitespace is kept because the signed digests cover the exact text, so dropping it
            // would make a valid signature fail.
            doc.PreserveWhitespace = true;
            // A null resolver stops external DTDs and entities from being fetched while loading.
            doc.XmlResolver = null;
            XmlNodeList infElements = null;

            try
            {
                doc.Load(fileNFe);
            }
            catch (Exception e)
            {
                MessageBox.Show("Não foi possivel ler o arquivo." + e.Message);
                return false;
            }

            infElements = doc.GetElementsByTagName("NFe");

            if (infElements.Count != 0)
            {
                return CheckSignatureNFe(infElements);
            }
            else
            {
                MessageBox.Show("A tag 'NFe' não foi encontrada no XML.");
            }

            return false;
        }

        private static bool CheckSignatureNFe(XmlNodeList tagVal)
        {

            // Only the first NFe element is checked, and copying it into its own document makes
            // Signature lookups and references resolve within that element alone.
            string xml = tagVal[0].OuterXml;


            var _doc = new XmlDocument();
            _doc.PreserveWhitespace = true;
            _doc.XmlResolver = null;

            _doc.LoadXml(xml);



            SignedXml signXml = new SignedXml(_doc);
            XmlNodeList nodeList = _doc.GetElementsByTagName("Signature");

            if (nodeList.Count == 0)
            {
                return false;
            }

            signXml.LoadXml((XmlElement)nodeList[0]);

            IEnumerator rsaKeyEnumerator;

            rsaKeyEnumerator = signXml.KeyInfo.GetEnumerator();
            // With an empty KeyInfo there is no key to check against, so the signature is reported
            // invalid.
            if (!rsaKeyEnumerator.MoveNext())
            {
                return false;
            }

            KeyInfoX509Data x509Data = rsaKeyEnumerator.Current as KeyInfoX509Data;

            if (x509Data == null || x509Data.Certificates == null)
            {
                return false;
            }

            X509Certificate2 key = (X509Certificate2)x509Data.Certificates[0];

            // Returns true only when the SignedInfo signature and each reference digest match
            // under this key.
            return signXml.CheckSignature(key.PublicKey.Key);
        }
    }
}
