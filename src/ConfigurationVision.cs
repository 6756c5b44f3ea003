/*
 * Keeps the whole vision configuration, which is one ParametersDistances plus a list of per-camera
 * ConfigVision entries, in an XML file. Load either reads the file or, when the file is missing,
 * builds defaults and writes them out at once. In both cases it then pads the data to four cameras
 * with three search points each, which Clone's fixed indexing relies on. The path lives in
 * XmlFile, which is not serialized and is set again on every Load. ConfigVCT is a separate set of
 * three heights and four widths with its own copy method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ConfigUtility;

namespace VICVAPI
{
    [XmlRoot("ConfigurationVision")]
    public class ConfigurationVision
    {
        public ParametersDistances DisParam = new ParametersDistances();
        [XmlArray("ConfigVisions"), XmlArrayItem("ConfigVisionItem")]
        public List<ConfigVision> VisionParams = new List<ConfigVision>();

        [XmlIgnore]
        public string XmlFile = "";

        public ConfigurationVision()
        {
        }

        /// <summary>
        /// Takes exactly the first four cameras, so VisionParams needs at least four entries, which
        /// Load ensures; any further entries are dropped. XmlFile keeps its empty default in the
        /// copy.
        /// </summary>
        public ConfigurationVision Clone()
        {
            ConfigurationVision cloneConfigurationVision = new ConfigurationVision();
            cloneConfigurationVision.DisParam = this.DisParam.Clone();
            cloneConfigurationVision.VisionParams = new List<ConfigVision>();
            cloneConfigurationVision.VisionParams.Add(VisionParams[0].Clone());
            cloneConfigurationVision.VisionParams.Add(VisionParams[1].Clone());
            cloneConfigurationVision.VisionParams.Add(VisionParams[2].Clone());
            cloneConfigurationVision.VisionParams.Add(VisionParams[3].Clone());

            return cloneConfigurationVision;
        }

        /// <summary>
        /// Pads VisionParams up to four cameras, and each camera's search points up to three, so
        /// that Clone and per-camera indexing 0..3 are valid. Existing entries are kept.
        /// </summary>
        private void InitParamsClass()
        {
            this.DisParam.InitParamsClass();
            foreach (ConfigVision item in this.VisionParams)
                item.InitParamsClass();
            while (this.VisionParams.Count < 4)
            {
                ConfigVision configVision = new ConfigVision();
                configVision.InitParamsClass();
                this.VisionParams.Add(configVision);
            }
        }

        /// <summary>
        /// Writes to the path held in XmlFile; a newly constructed instance has an empty path until
        /// Load sets it.
        /// </summary>
        public void Save()
        {
            XmlCfgHelper.XmlSerializeToFile(this, XmlFile, Encoding.UTF8);
        }

        public static ConfigurationVision Load(string xmlfile)
        {
            // A missing file is not an error: padded defaults are written to that path, so the
            // next Load reads them back.
            if (!File.Exists(xmlfile))
            {
                ConfigurationVision configurationVision = new ConfigurationVision();
                configurationVision.XmlFile = xmlfile;
                configurationVision.InitParamsClass();
                configurationVision.Save();
                return configurationVision;
            }

            ConfigurationVision loadedConfiguration = XmlCfgHelper.XmlDeserializeFromFile<ConfigurationVision>(xmlfile, Encoding.UTF8);
            // XmlFile is marked [XmlIgnore], so it is restored here from the argument rather than
            // from the file.
            loadedConfiguration.XmlFile = xmlfile;
            loadedConfiguration.afterLoad();
            return loadedConfiguration;
        }

        private void afterLoad()
        {
            this.InitParamsClass();
        }

        /// <summary>
        /// Returns the names in VisionParams order, one per camera, with duplicates kept.
        /// </summary>
        public List<string> GetNames()
        {
            List<string> list = new List<string>();
            foreach (var item in VisionParams)
            {
                list.Add(item.Name);
            }
            return list;
        }

        public List<int> GetIDs()
        {
            List<int> list = new List<int>();
            foreach (var item in VisionParams)
                list.Add(item.ID);
            return list;
        }
    }

    public class ConfigVCT
    {
        public int H1;
        public int H2;
        public int H3;
        public int W1;
        public int W2;
        public int W3;
        public int W4;

        public ConfigVCT()
        {
            H1 = 3030;
            H2 = 2870;
            H3 = 3030;
            W1 = 3090;
            W2 = 4300;
            W3 = 4300;
            W4 = 3090;
        }

        internal void InitParamsClass()
        {
        }

        internal ConfigVCT Clone()
        {
            ConfigVCT cloneConfigVCT = new ConfigVCT();
            cloneConfigVCT.H1 = this.H1;
            cloneConfigVCT.H2 = this.H2;
            cloneConfigVCT.H3 = this.H3;
            cloneConfigVCT.W1 = this.W1;
            cloneConfigVCT.W2 = this.W2;
            cloneConfigVCT.W3 = this.W3;
            cloneConfigVCT.W4 = this.W4;
            return cloneConfigVCT;
        }
    }
}
