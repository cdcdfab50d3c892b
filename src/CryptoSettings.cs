/*
 * Holds a named set of cryptographic settings (title, description, an RSA provider, key, salt, key
 * length, flags and cipher kind) and moves them to and from XML. Key and salt are filled lazily
 * through KeyLoader on first read. Changing the description or key length clears them, so the next
 * read loads them again. ReadXml assigns fields directly and so bypasses the setters' checks and
 * resets. WriteXml reads Key and Salt through their properties, so serializing can trigger a load.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.Globalization;
using System.IO;

internal class CryptoSettings
{
    string title;
    string description;
    int keyLength = ConstantResolver.yyr(7);
    bool isEnabled;
    CipherKind algorithm;    
    bool isHidden = ConstantResolver.yyr(2) != 0;
    /// <summary>
    /// Created at construction and replaced with a fresh provider whenever Description changes.
    /// </summary>
    RSACryptoServiceProvider cryptoProvider = CryptoHelper.CreateProvider();
    byte[] key;
    byte[] salt;
    public string Title
    {
        get { return title; }
        set
        {
            title = value;
        }
    }
    public string Description
    {
        get { return description; }
        set
        {
            // Only a real change resets anything; assigning the same string keeps the provider and
            // any loaded key and salt.
            if ((value) != (description))
            {
                description = value;
                cryptoProvider = CryptoHelper.CreateProvider();
                key = null;
                salt = null;
            }
        }
    }
    public int KeyLength
    {
        get { return keyLength; }
        set
        {
            // The range is inclusive at both ends, and the field initializer uses the lower bound,
            // so the default is the minimum. An out-of-range value throws before any state
            // changes.
            if (value < ConstantResolver.yyr(7) || value > ConstantResolver.yyr(8))
            {
                throw new System.ArgumentOutOfRangeException(StringConstants.yyl(20395), StringConstants.yyl(20391));
            }

            // A changed length clears key and salt so they are loaded again on the next read; an
            // equal value leaves them intact.
            if ((value) != (keyLength))
            {
                key = null;
                salt = null;
                keyLength = value;
            }
        }
    }
    public CipherKind Algorithm
    {
        get { return algorithm; }
        set
        {
            algorithm = value;
        }
    }
    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            isEnabled = value;
        }
    }
    public bool IsHidden
    {
        get { return isHidden; }
        set
        {
            isHidden = value;
        }
    }
    public int VisibilityCode
    {
        get
        {
            // Maps the hidden flag to one of two resolver constants; no other value is returned.
            if (isHidden == false) return ConstantResolver.yyr(9);
            else return ConstantResolver.yyr(10);
        }
    }
    internal RSACryptoServiceProvider CryptoProvider
    {
        get { return cryptoProvider; }
    }
    internal byte[] Key
    {
        get
        {
            // Key and Salt are loaded lazily and together by KeyLoader.LoadKeyAndSalt; a null field, after a
            // reset or before any load, triggers it on the next read.
            if (key == null)
            {
                KeyLoader.LoadKeyAndSalt(this);
            }
            return key;
        }
        set
        {
            key = value;
        }
    }
    internal byte[] Salt
    {
        get
        {
            if (salt == null)
            {
                KeyLoader.LoadKeyAndSalt(this);
            }
            return salt;
        }
        set
        {
            salt = value;
        }
    }
    public virtual void LoadFromXml(string xml)
    {
        // DTD processing is prohibited, so input containing a DTD throws instead of being
        // processed.
        XmlTextReader reader = new XmlTextReader(xml, (XmlNodeType)ConstantResolver.yyr(2), null);
        reader.DtdProcessing = DtdProcessing.Prohibit;
        ReadXml(reader);
        reader.Close();
    }


    public virtual string ToXml(bool full)
    {
        StringWriter stringWriter = new StringWriter();
        XmlTextWriter writer = new XmlTextWriter(stringWriter);
        WriteXml(writer, full);
        writer.Close();
        string result = stringWriter.ToString();
        stringWriter.Close();
        return result;
    }


    public virtual void ReadXml(XmlReader reader)
    {
        // Expects one wrapping element whose children may come in any order; each recognised name
        // consumes its element and loops. A missing element leaves that field's current value, and
        // a repeated one overwrites the earlier value.
        reader.ReadStartElement();
        while (reader.IsStartElement())
        {
            string name = reader.Name;

            if (name == StringConstants.yyl(20380))
            {
                title = reader.ReadElementString();
                continue;
            }

            if (name == StringConstants.yyl(20336))
            {
                description = reader.ReadElementString();
                continue;
            }

            if (name == StringConstants.yyl(20328))
            {
                CryptoHelper.ReadProvider(cryptoProvider, reader, StringConstants.yyl(20328));
                continue;
            }

            if (name == StringConstants.yyl(20288))
            {
                key = CryptoHelper.ReadBase64(reader, StringConstants.yyl(20288));
                continue;
            }

            if (name == StringConstants.yyl(20304))
            {
                salt = CryptoHelper.ReadBase64(reader, StringConstants.yyl(20304));
                continue;
            }

            if (name == StringConstants.yyl(20324))
            {
                // Parsed with invariant culture and assigned directly, so the KeyLength range
                // check and the key reset do not apply here.
                keyLength = int.Parse(reader.ReadElementString(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                continue;
            }

            if (name == StringConstants.yyl(20257))
            {
                isEnabled = bool.Parse(reader.ReadElementString());
                continue;
            }

            if (name == StringConstants.yyl(20229))
            {
                // Enum.Parse is case-sensitive here and accepts names or numeric strings; an
                // unknown name throws.
                algorithm = (CipherKind)Enum.Parse(typeof(CipherKind), reader.ReadElementString());
                continue;
            }

            if (name == StringConstants.yyl(20246))
            {
                isHidden = bool.Parse(reader.ReadElementString());
                continue;
            }

            // Any unrecognised child stops reading with an exception naming that element.
            throw new System.InvalidOperationException(string.Format(StringConstants.yyl(20192), reader.Name));


        };
        reader.ReadEndElement();


    }


    public virtual void WriteXml(XmlWriter writer, bool full)
    {
        writer.WriteStartElement(StringConstants.yyl(20150));
        writer.WriteElementString(StringConstants.yyl(20091), Title);
        // Description is left out of the short form, and the full flag is also passed on to the
        // provider writer.
        if (full)
        {
            writer.WriteElementString(StringConstants.yyl(20087), Description);
        }
        CryptoHelper.WriteProvider(CryptoProvider, writer, StringConstants.yyl(20039), full);
        // Reading Key and Salt here may call KeyLoader; Convert.ToBase64String throws if either is
        // still null afterwards.
        writer.WriteElementString(StringConstants.yyl(20015), Convert.ToBase64String(Key));
        writer.WriteElementString(StringConstants.yyl(20031), Convert.ToBase64String(Salt));
        writer.WriteElementString(StringConstants.yyl(20051), KeyLength.ToString(CultureInfo.InvariantCulture));
        // IsEnabled is written only when true and Algorithm only when non-zero, so a reader
        // meeting neither element keeps its existing values for them.
        if (IsEnabled == true)
        {
            writer.WriteElementString(StringConstants.yyl(18923), IsEnabled.ToString(CultureInfo.InvariantCulture));
        }
        if (Algorithm != 0)
        {
            writer.WriteElementString(StringConstants.yyl(18943), Algorithm.ToString());
        }
        // IsHidden is written only when false, so a hidden setting produces no element and the
        // reader's existing value stands.
        if (IsHidden == false)
        {
            writer.WriteElementString(StringConstants.yyl(18888), IsHidden.ToString(CultureInfo.InvariantCulture));
        }



        writer.WriteEndElement();


    }

}
