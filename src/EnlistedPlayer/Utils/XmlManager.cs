/*
 * Keeps the enlistment record of each campaign as an XML file in a CampaignSave folder next to the
 * assembly. The constructor computes the paths into static fields, so it needs Campaign.Current
 * and each new instance overwrites them. CreateXml writes the five fields of
 * EnlistedBehaviour._troopRecord, and LoadXml reads them back as strings in the same order for
 * PlayerJoinParty.LoadRecord. XmlExists and DeleteXml check for and remove that file.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;

namespace EnlistedPlayer
{
    class XmlManager
    {/// XmlManager can create, delete a record
     /// it also load back the savegame data

        static string filePath = "";
        static string campaignFilePath = "";
        public XmlManager()
        {
        ///Current execution path
        filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CampaignSave" + Path.DirectorySeparatorChar);
            if (!File.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // The file name includes the campaign's unique game id, so each campaign keeps its own
            // record.
            campaignFilePath = Path.Combine(filePath + Campaign.Current.UniqueGameId + "_enlisted_record.xml");
        }
        internal void CreateXml()
        {
            XDocument xDoc = new XDocument();
            xDoc.Add(new XElement("root"));
            XElement xRoot = xDoc.Element("root");
            xRoot.Add(new XElement("currentUnit", EnlistedBehaviour._troopRecord.currentUnit.StringId));
            xRoot.Add(new XElement("exp", EnlistedBehaviour._troopRecord.exp));
            // The join date is stored as a count of days, which LoadRecord turns back into a
            // CampaignTime.
            xRoot.Add(new XElement("joinedDate", EnlistedBehaviour._troopRecord.joinedDate.ToDays));
            xRoot.Add(new XElement("joinedParty", EnlistedBehaviour._troopRecord.joinedParty.StringId));
            xRoot.Add(new XElement("killCount", EnlistedBehaviour._troopRecord.killCount));
            // Save replaces any existing record file for this campaign.
            xDoc.Save(campaignFilePath);

        }
        internal bool XmlExists()
        {
            if (File.Exists(campaignFilePath))
            {
                return true;
            }

            return false;
        }

        internal void DeleteXml()
        {
            if (File.Exists(campaignFilePath))
            {
                File.Delete(campaignFilePath);
            }
        }

        internal List<string> LoadXml()
        {
            // Load throws when the file is missing, so XmlExists is the check to use first.
            XDocument xDoc = XDocument.Load(campaignFilePath);
            XElement xRoot = xDoc.Element("root");
            List<string> values = new List<string>();
            // This order is the one LoadRecord reads by index; changing it here breaks loading.
            values.Add(xRoot.Element("currentUnit").Value);
            values.Add(xRoot.Element("exp").Value);
            values.Add(xRoot.Element("joinedDate").Value);
            values.Add(xRoot.Element("joinedParty").Value);
            values.Add(xRoot.Element("killCount").Value);
            return values;
        }
    }
}
