/*
 * Reads a sectioned config file through IniFile once, at construction, into a map of named
 * profiles, each a ProfileSettings bag keyed by connector property names rather than the file's
 * own key names. Load throws a ParseException naming the path when AttributeMatcher.Z reports
 * false for it. It then walks every non-empty section, copies only the keys found in
 * PropertyNames, and turns credential_source set to Ec2InstanceMetadata into UseEC2Roles=true.
 * GetProfiles hands back the same map that Load filled.
 */
namespace SharePointConnector
{
    using System;

    using System.Data;

    using System.Xml.Serialization;

    using System.Data.Common;
    using System.Runtime.Serialization.Json;

    internal class AwsConfigFileReader
    {
        /// <summary>
        /// Pairs each key accepted from the file with the property name it is stored under in
        /// ProfileSettings; keys not present here are skipped, except credential_source.
        /// </summary>
        private static ValueMap<string, string> PropertyNames;
        private readonly string configPath;
        private readonly ValueMap<string, ProfileSettings> profiles = new ValueMap<string, ProfileSettings>();
        private long lastModified;

        static AwsConfigFileReader()
        {
            AwsConfigFileReader.PropertyNames = new ValueMap<string, string>();
            AwsConfigFileReader.PropertyNames.MI("aws_access_key_id", "AccessKey");
            AwsConfigFileReader.PropertyNames.MI("aws_secret_access_key", "SecretKey");
            AwsConfigFileReader.PropertyNames.MI("aws_session_token", "SecurityToken");
            AwsConfigFileReader.PropertyNames.MI("role_arn", "RoleARN");
            AwsConfigFileReader.PropertyNames.MI("mfa_serial", "MfaSerialNumber");
        }
        public AwsConfigFileReader(string path)
        {
            this.configPath = path;
            this.Load();
        }

        private void Load()
        {
            // Checked before IniFile.Load so that a bad path surfaces as a ParseException that
            // names the path.
            if (!AttributeMatcher.Z(this.configPath))
            {
                throw new ParseException("AWSConfigurationReader", "Can't find configuration file in " + this.configPath);
            }
            IniFile import = IniFile.Load(this.configPath);
            try
            {
                // An IOException here is swallowed, leaving lastModified at zero, so the profiles
                // still load.
                this.lastModified = AttributeMatcher.y(this.configPath);
            }
            catch (System.IO.IOException ignore)
            {
            }
            foreach (string key in import.GetSectionNames())
            {
                // Sections with an empty name are skipped and never become profiles.
                if (!AttributeMatcher.IsNullOrEmpty(key))
                {
                    ProfileSettings settings = new ProfileSettings();
                    foreach (string item in import.GetKeys(key))
                    {
                        if (AwsConfigFileReader.PropertyNames.ContainsKey(item))
                        {
                            settings.SetValue(AwsConfigFileReader.PropertyNames.D(item), import.GetValue(key, item));
                        }
                        else if ("credential_source".Equals(item) && AttributeMatcher.EqualsIgnoreCase("Ec2InstanceMetadata", import.GetValue(key, item)))
                        {
                            // Only credential_source equal to Ec2InstanceMetadata, compared
                            // ignoring case, sets this flag; other credential_source values are
                            // dropped.
                            settings.SetValue("UseEC2Roles", "true");
                        }
                    }
                    // Profiles are keyed by the section name as written in the file.
                    this.profiles.MI(key, settings);
                }
            }
        }

        public ValueMap<string, ProfileSettings> GetProfiles()
        {
            return this.profiles;
        }

        /// <summary>
        /// Per-profile string settings whose keys are the property names from PropertyNames, plus
        /// UseEC2Roles.
        /// </summary>
        public sealed class ProfileSettings
        {
            private readonly ValueMap<string, string> values = new ValueMap<string, string>();

            public void SetValue(string key, string value)
            {
                this.values.MI(key, value);
            }
            public string GetValue(string key)
            {
                return this.values.D(key);
            }
			
        }
    }

}
