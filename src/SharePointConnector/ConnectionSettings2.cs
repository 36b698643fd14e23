/*
 * Holds a fixed set of 87 named connection settings as typed fields and works on them by name: it
 * resets all or one of them to defaults, lists the names, checks whether a name is known, reads
 * and writes values with type conversion, maps a name to its display form, and copies every value
 * into a property dictionary. A setting can be spelled three ways: spaced ("Access Key"), compact
 * ("AccessKey") or lowercase compact ("accesskey"). Each method tests only the spellings it lists,
 * and a name matches when NameComparer.Compare returns 0. TrySetProperty writes the values that
 * TryGetProperty and FillPropertyDictionary later read, and ResetProperties or TryResetProperty
 * put back the defaults. All eight overrides repeat the full list, so adding a setting, renaming
 * one or changing a default means editing all of them together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace SharePointConnector
{
    /// <summary>
    /// Keeps one field per setting and maps names to those fields through a chain of comparisons in
    /// each override. No table or dictionary backs the names, so a lookup tries the settings one at
    /// a time in the listed order until one matches or the list runs out.
    /// </summary>
    internal sealed class ConnectionSettings2 : ConnectionPropertiesBase
    {
        /// <summary>
        /// Writes every field back to its default in one pass, without matching any name. Each
        /// value here must equal the one written by the matching TryResetProperty branch, or a full
        /// reset and a single reset would leave different values. Fifteen fields are booleans, four
        /// are integers and the other 68 are strings. Every string gets a non-null literal, so
        /// FillPropertyDictionary's ToString calls have a string to work on after a reset.
        /// </summary>
        public override void ResetProperties()
        {
            // Credential and identifier strings such as this one start as the empty string, not
            // null. Until a value is set, TryGetProperty returns "" for them and
            // FillPropertyDictionary writes "".
            accessKey = "";
            // Boolean settings that default to false, like this one, export as "False" from
            // FillPropertyDictionary, because Boolean.ToString capitalises. They come back from
            // TryGetProperty as a boxed false.
            this.aggregateFiles = false;
            // One of five booleans whose default is true. The others are bufferChanges,
            // includeCustomNames, recalculate and useVirtualHosting, and TryResetProperty restores
            // true for each of them as well.
            this.allowFormula = true;
            authScheme = "";
            this.awsAccessKey = "";
            awsExternalId = "";
            awsPrincipalArn = "";
            // One of the string settings with a non-empty default. The same literal is repeated in
            // TryResetProperty, so changing it only here would leave a single-setting reset
            // restoring the old value.
            awsRegion = "NORTHERNVIRGINIA";
            awsRoleArn = "";
            awsSecretKey = "";
            awsSessionToken = "";
            azureAccessKey = "";
            // Defaults to the literal "GLOBAL". Like every string setting, it is stored and
            // returned as written, and later values are not checked against any fixed set.
            azureEnvironment = "GLOBAL";
            this.azureSharedAccessSignature = "";
            azureStorageAccount = "";
            azureTenant = "";
            browsableSchemas = "";
            bufferChanges = true;
            // charset holds text, not an encoding object. "UTF-8" is only the stored default, and
            // TrySetProperty later accepts any string without resolving it to an encoding.
            charset = "UTF-8";
            clientCulture = "";
            // Defaults to "Auto". This is the only setting whose default is a mixed-case word that
            // does not start a longer token such as "ReadAs".
            connectionType = "Auto";
            culture = "";
            customHeaders = "";
            customUrlParams = "";
            defineTables = "";
            // emptyValueMode and nullValueMode (reset below to "ReadAsNull") are separate string
            // fields with their own defaults. Setting or resetting one leaves the other unchanged.
            emptyValueMode = "ReadAsEmpty";
            enableOleDbCompatibility = false;
            excelFile = "";
            folderId = "";
            hasCrossSheetReferences = false;
            // header is a string field whose default is the text "true", not a boolean. It
            // therefore follows the string conversion rules in TrySetProperty and comes back from
            // TryGetProperty as a string.
            header = "true";
            ignoreCalcError = false;
            includeCustomNames = true;
            this.includeDropboxTeamResources = false;
            includeItemsFromAllDrives = false;
            this.includeSubdirectories = false;
            // maxRows is one of four integer settings, with rowScanDepth, skipTop and timeout. Its
            // default, -1, is the only negative default among them.
            maxRows = -1;
            metadataDiscoveryUri = "";
            mfaSerialNumber = "";
            mfaToken = "";
            nullValueMode = "ReadAsNull";
            this.nullValues = "";
            this.oauthAccessTokenUrl = "";
            this.oauthAuthorizationUrl = "";
            oauthGrantType = "CODE";
            oauthJwtCert = "";
            this.oauthJwtCertPassword = "";
            // The two certificate subject settings, this one and sshClientCertSubject, both
            // default to the single character "*" rather than the empty string.
            this.oauthJwtCertSubject = "*";
            // The two certificate type defaults differ: this one is "PEMKEY_BLOB", while
            // sshClientCertType below is "PEMKEY_FILE". Copying one reset line to make the other
            // would carry the wrong literal.
            oauthJwtCertType = "PEMKEY_BLOB";
            oauthJwtIssuer = "";
            this.oauthJwtSubject = "";
            this.oauthPasswordGrantMode = "Post";
            oracleNamespace = "";
            orientation = "Vertical";
            password = "";
            projectId = "";
            pseudoColumns = "";
            this.recalculate = true;
            region = "";
            // rowScanDepth defaults to 15 and skipTop, below, to 0. This class enforces no bounds
            // on either, so whatever TrySetProperty receives is kept.
            rowScanDepth = 15;
            scope = "";
            secretKey = "";
            sharePointEdition = "SharePointOnline";
            showEmptyRows = false;
            skipTop = 0;
            sshAuthMode = "Password";
            sshClientCert = "";
            sshClientCertPassword = "";
            sshClientCertSubject = "*";
            sshClientCertType = "PEMKEY_FILE";
            sshPassword = "";
            sshUser = "";
            this.sslMode = "AUTOMATIC";
            sslServerCert = "";
            this.ssoExchangeUrl = "";
            this.ssoLoginUrl = "";
            this.ssoProperties = "";
            storageBaseUrl = "";
            // temporaryTokenDuration holds the text "3600", not an integer. It is converted with
            // Convert.ToString when set and exported unchanged by FillPropertyDictionary.
            temporaryTokenDuration = "3600";
            // timeout is an integer that defaults to 60. When set, it goes through
            // Convert.ToInt32, so its input follows integer conversion rules, not string ones.
            timeout = 60;
            typeDetectionScheme = "ColumnFormat";
            uri = "";
            useFastInsert = false;
            useLakeFormation = false;
            this.user = "";
            useVirtualHosting = true;
            // verbosity is stored as text with the default "1", even though the default looks
            // numeric. After this last assignment, every field holds its default.
            verbosity = "1";
        }

        /// <summary>
        /// Resets the one setting whose spaced display name matches and returns true. If no branch
        /// matches, it returns false and changes nothing. Only the spaced spelling is tested here,
        /// while IsKnownProperty and GetCanonicalName also accept the compact one. Passing
        /// "AccessKey" therefore resets something only if NameComparer treats it as equal to
        /// "Access Key". Running a name through GetCanonicalName first produces the exact spelling
        /// this method tests. What happens with null depends on NameComparer.
        /// </summary>
        public override bool TryResetProperty(string name)
        {
            // Branches are tested top to bottom and the first match returns at once. A name near
            // the end, such as "Verbosity", is reached only after 86 failed comparisons, while
            // "Access Key" needs one.
            if (0 == NameComparer.Compare(name, "Access Key"))
            {
                // Each matching branch assigns the same literal that ResetProperties uses and then
                // returns, so one successful call changes exactly one field.
                accessKey = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Aggregate Files"))
            {
                this.aggregateFiles = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Allow Formula"))
            {
                this.allowFormula = true;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Auth Scheme"))
            {
                authScheme = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWS Access Key"))
            {
                this.awsAccessKey = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWS External Id"))
            {
                awsExternalId = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWS Principal ARN"))
            {
                awsPrincipalArn = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWS Region"))
            {
                // Restores the same non-empty region literal that ResetProperties writes. If
                // either literal changes, the other must change with it.
                awsRegion = "NORTHERNVIRGINIA";
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWS Role ARN"))
            {
                awsRoleArn = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWS Secret Key"))
            {
                awsSecretKey = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWS Session Token"))
            {
                awsSessionToken = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Azure Access Key"))
            {
                azureAccessKey = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Azure Environment"))
            {
                // Puts back "GLOBAL", the same default the full reset uses.
                azureEnvironment = "GLOBAL";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Azure Shared Access Signature"))
            {
                this.azureSharedAccessSignature = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Azure Storage Account"))
            {
                azureStorageAccount = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Azure Tenant"))
            {
                azureTenant = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Browsable Schemas"))
            {
                browsableSchemas = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Buffer Changes"))
            {
                // Restores true, not false, matching the default set in ResetProperties for this
                // boolean.
                bufferChanges = true;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Charset"))
            {
                // Restores the text "UTF-8"; whatever encoding name was stored before is
                // discarded.
                charset = "UTF-8";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Client Culture"))
            {
                clientCulture = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Connection Type"))
            {
                // Restores "Auto", the default connection type text.
                connectionType = "Auto";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Culture"))
            {
                culture = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Custom Headers"))
            {
                customHeaders = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Custom Url Params"))
            {
                customUrlParams = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Define Tables"))
            {
                defineTables = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Empty Value Mode"))
            {
                // Restores "ReadAsEmpty". The Null Value Mode branch further down restores
                // "ReadAsNull", because the two are separate fields.
                emptyValueMode = "ReadAsEmpty";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Enable Ole Db Compatibility"))
            {
                enableOleDbCompatibility = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Excel File"))
            {
                excelFile = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Folder Id"))
            {
                folderId = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Has Cross Sheet References"))
            {
                hasCrossSheetReferences = false;
                return true;
            }
            // One-word settings such as "Header" are spelled the same in display and compact form,
            // so a compact spelling from the caller does match this literal.
            if (0 == NameComparer.Compare(name, "Header"))
            {
                // Restores the string "true", not a boolean. TryGetProperty then returns that
                // string, and a (bool) cast on it throws InvalidCastException.
                header = "true";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Ignore Calc Error"))
            {
                ignoreCalcError = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Include Custom Names"))
            {
                includeCustomNames = true;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Include Dropbox Team Resources"))
            {
                this.includeDropboxTeamResources = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Include Items From All Drives"))
            {
                includeItemsFromAllDrives = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Include Subdirectories"))
            {
                this.includeSubdirectories = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Max Rows"))
            {
                // Restores -1, the integer default, and boxes nothing; later reads return it as a
                // boxed Int32.
                maxRows = -1;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Metadata Discovery URI"))
            {
                metadataDiscoveryUri = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "MFA Serial Number"))
            {
                mfaSerialNumber = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "MFA Token"))
            {
                mfaToken = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Null Value Mode"))
            {
                nullValueMode = "ReadAsNull";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Null Values"))
            {
                this.nullValues = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth Access Token URL"))
            {
                this.oauthAccessTokenUrl = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth Authorization URL"))
            {
                this.oauthAuthorizationUrl = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth Grant Type"))
            {
                oauthGrantType = "CODE";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth JWT Cert"))
            {
                oauthJwtCert = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth JWT Cert Password"))
            {
                this.oauthJwtCertPassword = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth JWT Cert Subject"))
            {
                // Restores "*", not the empty string, for the certificate subject.
                this.oauthJwtCertSubject = "*";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth JWT Cert Type"))
            {
                // Resets to "PEMKEY_BLOB", which differs from the SSH certificate type reset
                // further below.
                oauthJwtCertType = "PEMKEY_BLOB";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth JWT Issuer"))
            {
                oauthJwtIssuer = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth JWT Subject"))
            {
                this.oauthJwtSubject = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuth Password Grant Mode"))
            {
                this.oauthPasswordGrantMode = "Post";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Oracle Namespace"))
            {
                oracleNamespace = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Orientation"))
            {
                orientation = "Vertical";
                return true;
            }
            // Clears the password to the empty string, not null, so later ToString calls on it
            // still succeed.
            if (0 == NameComparer.Compare(name, "Password"))
            {
                password = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Project Id"))
            {
                projectId = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Pseudo Columns"))
            {
                pseudoColumns = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Recalculate"))
            {
                this.recalculate = true;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Region"))
            {
                region = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Row Scan Depth"))
            {
                // Restores 15, the same integer default used by ResetProperties.
                rowScanDepth = 15;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Scope"))
            {
                scope = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Secret Key"))
            {
                secretKey = "";
                return true;
            }
            // The display name splits the word into "Share Point Edition". A caller passing
            // "SharePoint Edition" or "SharePointEdition" matches only if NameComparer treats
            // those spellings as equal to this one.
            if (0 == NameComparer.Compare(name, "Share Point Edition"))
            {
                // Restores "SharePointOnline", a non-empty string default.
                sharePointEdition = "SharePointOnline";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Show Empty Rows"))
            {
                showEmptyRows = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Skip Top"))
            {
                skipTop = 0;
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSH Auth Mode"))
            {
                sshAuthMode = "Password";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSH Client Cert"))
            {
                sshClientCert = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSH Client Cert Password"))
            {
                sshClientCertPassword = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSH Client Cert Subject"))
            {
                // Restores "*" for the SSH certificate subject, the same default as the JWT
                // certificate subject.
                sshClientCertSubject = "*";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSH Client Cert Type"))
            {
                // Restores "PEMKEY_FILE", not the "PEMKEY_BLOB" used for the JWT certificate type.
                sshClientCertType = "PEMKEY_FILE";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSH Password"))
            {
                sshPassword = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSH User"))
            {
                sshUser = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSL Mode"))
            {
                // Restores "AUTOMATIC", written in capitals.
                this.sslMode = "AUTOMATIC";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSL Server Cert"))
            {
                sslServerCert = "";
                return true;
            }
            // The display form here is "SSO Exchange Url" with mixed-case "Url", while the next
            // setting, "SSO Login URL", uses capitals. A caller must pass the exact casing unless
            // NameComparer ignores case.
            if (0 == NameComparer.Compare(name, "SSO Exchange Url"))
            {
                this.ssoExchangeUrl = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSO Login URL"))
            {
                this.ssoLoginUrl = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSO Properties"))
            {
                this.ssoProperties = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Storage Base URL"))
            {
                storageBaseUrl = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Temporary Token Duration"))
            {
                // Restores the text "3600". The field is a string, so the literal is quoted here
                // and not an integer.
                temporaryTokenDuration = "3600";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Timeout"))
            {
                // Restores the integer 60 for timeout.
                timeout = 60;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Type Detection Scheme"))
            {
                typeDetectionScheme = "ColumnFormat";
                return true;
            }
            if (0 == NameComparer.Compare(name, "URI"))
            {
                uri = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Use Fast Insert"))
            {
                useFastInsert = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Use Lake Formation"))
            {
                useLakeFormation = false;
                return true;
            }
            if (0 == NameComparer.Compare(name, "User"))
            {
                // Clears the user name to the empty string.
                this.user = "";
                return true;
            }
            if (0 == NameComparer.Compare(name, "Use Virtual Hosting"))
            {
                useVirtualHosting = true;
                return true;
            }
            if (0 == NameComparer.Compare(name, "Verbosity"))
            {
                // Restores the text "1". This is the last branch before the no-match return.
                verbosity = "1";
                return true;
            }
            // Reached only when none of the 87 display names matched. No field has changed, so a
            // caller can treat false as an unknown or wrongly spelled name.
            return false;
        }

        /// <summary>
        /// Builds a new list on every call, so a caller can add or remove entries without affecting
        /// later calls or this object. The 87 names are the spaced display forms: the same strings
        /// GetCanonicalName returns and TryResetProperty tests. The compact and lowercase spellings
        /// used by IsKnownProperty, TryGetProperty and TrySetProperty are not listed.
        /// </summary>
        public override List<string> GetPropertyNames()
        {
            // Entries follow the same order as the branches in the other methods. Passing each
            // entry to TryResetProperty hits a branch every time. Passing each to TryGetProperty
            // finds a value only if NameComparer equates "Access Key" with "accesskey".
            return new List<string>
            {
                "Access Key", "Aggregate Files", "Allow Formula", "Auth Scheme", "AWS Access Key", "AWS External Id", "AWS Principal ARN", "AWS Region", "AWS Role ARN", "AWS Secret Key", "AWS Session Token", "Azure Access Key", "Azure Environment", "Azure Shared Access Signature", "Azure Storage Account", "Azure Tenant", "Browsable Schemas", "Buffer Changes", "Charset", "Client Culture", "Connection Type", "Culture", "Custom Headers", "Custom Url Params", "Define Tables", "Empty Value Mode", "Enable Ole Db Compatibility", "Excel File", "Folder Id", "Has Cross Sheet References", "Header", "Ignore Calc Error", "Include Custom Names", "Include Dropbox Team Resources", "Include Items From All Drives", "Include Subdirectories", "Max Rows", "Metadata Discovery URI", "MFA Serial Number", "MFA Token", "Null Value Mode", "Null Values", "OAuth Access Token URL", "OAuth Authorization URL", "OAuth Grant Type", "OAuth JWT Cert", "OAuth JWT Cert Password", "OAuth JWT Cert Subject", "OAuth JWT Cert Type", "OAuth JWT Issuer", "OAuth JWT Subject", "OAuth Password Grant Mode", "Oracle Namespace", "Orientation", "Password", "Project Id", "Pseudo Columns", "Recalculate", "Region", "Row Scan Depth", "Scope", "Secret Key", "Share Point Edition", "Show Empty Rows", "Skip Top", "SSH Auth Mode", "SSH Client Cert", "SSH Client Cert Password", "SSH Client Cert Subject", "SSH Client Cert Type", "SSH Password", "SSH User", "SSL Mode", "SSL Server Cert", "SSO Exchange Url", "SSO Login URL", "SSO Properties", "Storage Base URL", "Temporary Token Duration", "Timeout", "Type Detection Scheme", "URI", "Use Fast Insert", "Use Lake Formation", "User", "Use Virtual Hosting", "Verbosity"
            };
        }

        /// <summary>
        /// Returns true when the name equals either the compact or the spaced spelling of any
        /// setting, and false otherwise. It reads no fields and changes nothing. It accepts more
        /// spellings than TryResetProperty, so true here does not by itself mean TryResetProperty
        /// or TryGetProperty will find the same name. It accepts exactly the spellings
        /// GetCanonicalName maps, so IsKnownProperty(n) is true exactly when GetCanonicalName(n) is
        /// non-empty.
        /// </summary>
        public override bool IsKnownProperty(string name)
        {
            // Each branch pairs the compact spelling with the display spelling, and || runs the
            // second comparison only when the first fails. For example, "AccessKey" succeeds on
            // the first operand and "Access Key" on the second.
            if (0 == NameComparer.Compare(name, "AccessKey") || 0 == NameComparer.Compare(name, "Access Key"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AggregateFiles") || 0 == NameComparer.Compare(name, "Aggregate Files"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AllowFormula") || 0 == NameComparer.Compare(name, "Allow Formula"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AuthScheme") || 0 == NameComparer.Compare(name, "Auth Scheme"))
            {
                return true;
            }
            // Acronym prefixes keep their capitals in the compact form ("AWSAccessKey", not
            // "AwsAccessKey"). Whether other casings match depends on NameComparer.
            if (0 == NameComparer.Compare(name, "AWSAccessKey") || 0 == NameComparer.Compare(name, "AWS Access Key"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWSExternalId") || 0 == NameComparer.Compare(name, "AWS External Id"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWSPrincipalARN") || 0 == NameComparer.Compare(name, "AWS Principal ARN"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWSRegion") || 0 == NameComparer.Compare(name, "AWS Region"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWSRoleARN") || 0 == NameComparer.Compare(name, "AWS Role ARN"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWSSecretKey") || 0 == NameComparer.Compare(name, "AWS Secret Key"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AWSSessionToken") || 0 == NameComparer.Compare(name, "AWS Session Token"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AzureAccessKey") || 0 == NameComparer.Compare(name, "Azure Access Key"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AzureEnvironment") || 0 == NameComparer.Compare(name, "Azure Environment"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AzureSharedAccessSignature") || 0 == NameComparer.Compare(name, "Azure Shared Access Signature"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AzureStorageAccount") || 0 == NameComparer.Compare(name, "Azure Storage Account"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "AzureTenant") || 0 == NameComparer.Compare(name, "Azure Tenant"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "BrowsableSchemas") || 0 == NameComparer.Compare(name, "Browsable Schemas"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "BufferChanges") || 0 == NameComparer.Compare(name, "Buffer Changes"))
            {
                return true;
            }
            // For one-word settings such as this one, both operands are the same literal, because
            // the compact and display spellings are identical.
            if (0 == NameComparer.Compare(name, "Charset") || 0 == NameComparer.Compare(name, "Charset"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "ClientCulture") || 0 == NameComparer.Compare(name, "Client Culture"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "ConnectionType") || 0 == NameComparer.Compare(name, "Connection Type"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Culture") || 0 == NameComparer.Compare(name, "Culture"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "CustomHeaders") || 0 == NameComparer.Compare(name, "Custom Headers"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "CustomUrlParams") || 0 == NameComparer.Compare(name, "Custom Url Params"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "DefineTables") || 0 == NameComparer.Compare(name, "Define Tables"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "EmptyValueMode") || 0 == NameComparer.Compare(name, "Empty Value Mode"))
            {
                return true;
            }
            // The display form splits "OleDb" into "Ole Db". Both spellings are accepted here, but
            // TryResetProperty tests only the spaced one.
            if (0 == NameComparer.Compare(name, "EnableOleDbCompatibility") || 0 == NameComparer.Compare(name, "Enable Ole Db Compatibility"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "ExcelFile") || 0 == NameComparer.Compare(name, "Excel File"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "FolderId") || 0 == NameComparer.Compare(name, "Folder Id"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "HasCrossSheetReferences") || 0 == NameComparer.Compare(name, "Has Cross Sheet References"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Header") || 0 == NameComparer.Compare(name, "Header"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "IgnoreCalcError") || 0 == NameComparer.Compare(name, "Ignore Calc Error"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "IncludeCustomNames") || 0 == NameComparer.Compare(name, "Include Custom Names"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "IncludeDropboxTeamResources") || 0 == NameComparer.Compare(name, "Include Dropbox Team Resources"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "IncludeItemsFromAllDrives") || 0 == NameComparer.Compare(name, "Include Items From All Drives"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "IncludeSubdirectories") || 0 == NameComparer.Compare(name, "Include Subdirectories"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "MaxRows") || 0 == NameComparer.Compare(name, "Max Rows"))
            {
                return true;
            }
            // The compact spelling ends in capital "URI" while the field is named
            // metadataDiscoveryUri. Matching depends on these string literals, not on field names.
            if (0 == NameComparer.Compare(name, "MetadataDiscoveryURI") || 0 == NameComparer.Compare(name, "Metadata Discovery URI"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "MFASerialNumber") || 0 == NameComparer.Compare(name, "MFA Serial Number"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "MFAToken") || 0 == NameComparer.Compare(name, "MFA Token"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "NullValueMode") || 0 == NameComparer.Compare(name, "Null Value Mode"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "NullValues") || 0 == NameComparer.Compare(name, "Null Values"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthAccessTokenURL") || 0 == NameComparer.Compare(name, "OAuth Access Token URL"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthAuthorizationURL") || 0 == NameComparer.Compare(name, "OAuth Authorization URL"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthGrantType") || 0 == NameComparer.Compare(name, "OAuth Grant Type"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCert") || 0 == NameComparer.Compare(name, "OAuth JWT Cert"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCertPassword") || 0 == NameComparer.Compare(name, "OAuth JWT Cert Password"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCertSubject") || 0 == NameComparer.Compare(name, "OAuth JWT Cert Subject"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCertType") || 0 == NameComparer.Compare(name, "OAuth JWT Cert Type"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTIssuer") || 0 == NameComparer.Compare(name, "OAuth JWT Issuer"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTSubject") || 0 == NameComparer.Compare(name, "OAuth JWT Subject"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OAuthPasswordGrantMode") || 0 == NameComparer.Compare(name, "OAuth Password Grant Mode"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "OracleNamespace") || 0 == NameComparer.Compare(name, "Oracle Namespace"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Orientation") || 0 == NameComparer.Compare(name, "Orientation"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Password") || 0 == NameComparer.Compare(name, "Password"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "ProjectId") || 0 == NameComparer.Compare(name, "Project Id"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "PseudoColumns") || 0 == NameComparer.Compare(name, "Pseudo Columns"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Recalculate") || 0 == NameComparer.Compare(name, "Recalculate"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Region") || 0 == NameComparer.Compare(name, "Region"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "RowScanDepth") || 0 == NameComparer.Compare(name, "Row Scan Depth"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Scope") || 0 == NameComparer.Compare(name, "Scope"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SecretKey") || 0 == NameComparer.Compare(name, "Secret Key"))
            {
                return true;
            }
            // Accepts both "SharePointEdition" and "Share Point Edition". TryResetProperty tests
            // only the second, and TryGetProperty tests "sharepointedition".
            if (0 == NameComparer.Compare(name, "SharePointEdition") || 0 == NameComparer.Compare(name, "Share Point Edition"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "ShowEmptyRows") || 0 == NameComparer.Compare(name, "Show Empty Rows"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SkipTop") || 0 == NameComparer.Compare(name, "Skip Top"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSHAuthMode") || 0 == NameComparer.Compare(name, "SSH Auth Mode"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSHClientCert") || 0 == NameComparer.Compare(name, "SSH Client Cert"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSHClientCertPassword") || 0 == NameComparer.Compare(name, "SSH Client Cert Password"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSHClientCertSubject") || 0 == NameComparer.Compare(name, "SSH Client Cert Subject"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSHClientCertType") || 0 == NameComparer.Compare(name, "SSH Client Cert Type"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSHPassword") || 0 == NameComparer.Compare(name, "SSH Password"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSHUser") || 0 == NameComparer.Compare(name, "SSH User"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSLMode") || 0 == NameComparer.Compare(name, "SSL Mode"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSLServerCert") || 0 == NameComparer.Compare(name, "SSL Server Cert"))
            {
                return true;
            }
            // This compact spelling ends in "Url", while the next branch uses "SSOLoginURL". Each
            // literal must be passed as written unless NameComparer ignores case.
            if (0 == NameComparer.Compare(name, "SSOExchangeUrl") || 0 == NameComparer.Compare(name, "SSO Exchange Url"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSOLoginURL") || 0 == NameComparer.Compare(name, "SSO Login URL"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "SSOProperties") || 0 == NameComparer.Compare(name, "SSO Properties"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "StorageBaseURL") || 0 == NameComparer.Compare(name, "Storage Base URL"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "TemporaryTokenDuration") || 0 == NameComparer.Compare(name, "Temporary Token Duration"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Timeout") || 0 == NameComparer.Compare(name, "Timeout"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "TypeDetectionScheme") || 0 == NameComparer.Compare(name, "Type Detection Scheme"))
            {
                return true;
            }
            // "URI" is a single token, so the compact and display spellings coincide, as with the
            // other one-word settings.
            if (0 == NameComparer.Compare(name, "URI") || 0 == NameComparer.Compare(name, "URI"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "UseFastInsert") || 0 == NameComparer.Compare(name, "Use Fast Insert"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "UseLakeFormation") || 0 == NameComparer.Compare(name, "Use Lake Formation"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "User") || 0 == NameComparer.Compare(name, "User"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "UseVirtualHosting") || 0 == NameComparer.Compare(name, "Use Virtual Hosting"))
            {
                return true;
            }
            if (0 == NameComparer.Compare(name, "Verbosity") || 0 == NameComparer.Compare(name, "Verbosity"))
            {
                return true;
            }
            // Reached only when none of the 87 pairs matched. Nothing has been read or written.
            return false;
        }

        /// <summary>
        /// Compares the name with the lowercase compact spellings. On a match, it boxes the field's
        /// current value into value and returns true. Integers come out as boxed Int32 and booleans
        /// as boxed Boolean, so the caller must cast to the field's type, such as (int)value for
        /// "maxrows", or get InvalidCastException. An unmatched name returns false with value null.
        /// Display names such as "Access Key" reach a field only if NameComparer equates them with
        /// "accesskey".
        /// </summary>
        public override bool TryGetProperty(string name, out object value)
        {
            // Assigned before any comparison because an out parameter must be set on every path.
            // This null is what the caller sees when the final return false runs.
            value = null;
            if (0 == NameComparer.Compare(name, "accesskey"))
            {
                // Returns the current string reference. Strings are immutable, so the caller
                // cannot change the setting through it.
                value = accessKey;
                return true;
            }
            if (0 == NameComparer.Compare(name, "aggregatefiles"))
            {
                // The bool is boxed into a new object, so the caller gets a copy of the value, not
                // a link to the field.
                value = aggregateFiles;
                return true;
            }
            if (0 == NameComparer.Compare(name, "allowformula"))
            {
                value = allowFormula;
                return true;
            }
            if (0 == NameComparer.Compare(name, "authscheme"))
            {
                value = authScheme;
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsaccesskey"))
            {
                value = awsAccessKey;
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsexternalid"))
            {
                value = awsExternalId;
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsprincipalarn"))
            {
                value = awsPrincipalArn;
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsregion"))
            {
                value = awsRegion;
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsrolearn"))
            {
                value = awsRoleArn;
                return true;
            }
            if (0 == NameComparer.Compare(name, "awssecretkey"))
            {
                value = awsSecretKey;
                return true;
            }
            if (0 == NameComparer.Compare(name, "awssessiontoken"))
            {
                value = awsSessionToken;
                return true;
            }
            if (0 == NameComparer.Compare(name, "azureaccesskey"))
            {
                value = azureAccessKey;
                return true;
            }
            if (0 == NameComparer.Compare(name, "azureenvironment"))
            {
                value = azureEnvironment;
                return true;
            }
            if (0 == NameComparer.Compare(name, "azuresharedaccesssignature"))
            {
                value = azureSharedAccessSignature;
                return true;
            }
            if (0 == NameComparer.Compare(name, "azurestorageaccount"))
            {
                value = azureStorageAccount;
                return true;
            }
            if (0 == NameComparer.Compare(name, "azuretenant"))
            {
                value = azureTenant;
                return true;
            }
            if (0 == NameComparer.Compare(name, "browsableschemas"))
            {
                value = browsableSchemas;
                return true;
            }
            if (0 == NameComparer.Compare(name, "bufferchanges"))
            {
                value = bufferChanges;
                return true;
            }
            if (0 == NameComparer.Compare(name, "charset"))
            {
                value = charset;
                return true;
            }
            if (0 == NameComparer.Compare(name, "clientculture"))
            {
                value = clientCulture;
                return true;
            }
            if (0 == NameComparer.Compare(name, "connectiontype"))
            {
                value = connectionType;
                return true;
            }
            if (0 == NameComparer.Compare(name, "culture"))
            {
                value = culture;
                return true;
            }
            if (0 == NameComparer.Compare(name, "customheaders"))
            {
                value = customHeaders;
                return true;
            }
            if (0 == NameComparer.Compare(name, "customurlparams"))
            {
                value = customUrlParams;
                return true;
            }
            if (0 == NameComparer.Compare(name, "definetables"))
            {
                value = defineTables;
                return true;
            }
            if (0 == NameComparer.Compare(name, "emptyvaluemode"))
            {
                value = emptyValueMode;
                return true;
            }
            if (0 == NameComparer.Compare(name, "enableoledbcompatibility"))
            {
                value = enableOleDbCompatibility;
                return true;
            }
            if (0 == NameComparer.Compare(name, "excelfile"))
            {
                value = excelFile;
                return true;
            }
            if (0 == NameComparer.Compare(name, "folderid"))
            {
                value = folderId;
                return true;
            }
            if (0 == NameComparer.Compare(name, "hascrosssheetreferences"))
            {
                value = hasCrossSheetReferences;
                return true;
            }
            if (0 == NameComparer.Compare(name, "header"))
            {
                // Returns the header as a string, "true" after a reset, even though it reads like
                // a flag. Casting it to bool throws.
                value = header;
                return true;
            }
            if (0 == NameComparer.Compare(name, "ignorecalcerror"))
            {
                value = ignoreCalcError;
                return true;
            }
            if (0 == NameComparer.Compare(name, "includecustomnames"))
            {
                value = includeCustomNames;
                return true;
            }
            if (0 == NameComparer.Compare(name, "includedropboxteamresources"))
            {
                value = includeDropboxTeamResources;
                return true;
            }
            if (0 == NameComparer.Compare(name, "includeitemsfromalldrives"))
            {
                value = includeItemsFromAllDrives;
                return true;
            }
            if (0 == NameComparer.Compare(name, "includesubdirectories"))
            {
                value = includeSubdirectories;
                return true;
            }
            if (0 == NameComparer.Compare(name, "maxrows"))
            {
                // Returns maxRows as a boxed Int32, -1 after a reset. Unboxing it to long or
                // short, rather than int, throws InvalidCastException.
                value = maxRows;
                return true;
            }
            if (0 == NameComparer.Compare(name, "metadatadiscoveryuri"))
            {
                value = metadataDiscoveryUri;
                return true;
            }
            if (0 == NameComparer.Compare(name, "mfaserialnumber"))
            {
                value = mfaSerialNumber;
                return true;
            }
            if (0 == NameComparer.Compare(name, "mfatoken"))
            {
                value = mfaToken;
                return true;
            }
            if (0 == NameComparer.Compare(name, "nullvaluemode"))
            {
                value = nullValueMode;
                return true;
            }
            if (0 == NameComparer.Compare(name, "nullvalues"))
            {
                value = nullValues;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthaccesstokenurl"))
            {
                value = oauthAccessTokenUrl;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthauthorizationurl"))
            {
                value = oauthAuthorizationUrl;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthgranttype"))
            {
                value = oauthGrantType;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcert"))
            {
                value = oauthJwtCert;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcertpassword"))
            {
                value = oauthJwtCertPassword;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcertsubject"))
            {
                value = oauthJwtCertSubject;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcerttype"))
            {
                value = oauthJwtCertType;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtissuer"))
            {
                value = oauthJwtIssuer;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtsubject"))
            {
                value = oauthJwtSubject;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthpasswordgrantmode"))
            {
                value = oauthPasswordGrantMode;
                return true;
            }
            if (0 == NameComparer.Compare(name, "oraclenamespace"))
            {
                value = oracleNamespace;
                return true;
            }
            if (0 == NameComparer.Compare(name, "orientation"))
            {
                value = orientation;
                return true;
            }
            if (0 == NameComparer.Compare(name, "password"))
            {
                // Returns the stored password text as it is. Secret settings are read the same way
                // as any other setting.
                value = password;
                return true;
            }
            if (0 == NameComparer.Compare(name, "projectid"))
            {
                value = projectId;
                return true;
            }
            if (0 == NameComparer.Compare(name, "pseudocolumns"))
            {
                value = pseudoColumns;
                return true;
            }
            if (0 == NameComparer.Compare(name, "recalculate"))
            {
                value = recalculate;
                return true;
            }
            if (0 == NameComparer.Compare(name, "region"))
            {
                value = region;
                return true;
            }
            if (0 == NameComparer.Compare(name, "rowscandepth"))
            {
                // Returns 15 after a reset, boxed as Int32 like the other three integer settings.
                value = rowScanDepth;
                return true;
            }
            if (0 == NameComparer.Compare(name, "scope"))
            {
                value = scope;
                return true;
            }
            if (0 == NameComparer.Compare(name, "secretkey"))
            {
                value = secretKey;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sharepointedition"))
            {
                value = sharePointEdition;
                return true;
            }
            if (0 == NameComparer.Compare(name, "showemptyrows"))
            {
                value = showEmptyRows;
                return true;
            }
            if (0 == NameComparer.Compare(name, "skiptop"))
            {
                value = skipTop;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshauthmode"))
            {
                value = sshAuthMode;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcert"))
            {
                value = sshClientCert;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcertpassword"))
            {
                value = sshClientCertPassword;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcertsubject"))
            {
                value = sshClientCertSubject;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcerttype"))
            {
                value = sshClientCertType;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshpassword"))
            {
                value = sshPassword;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshuser"))
            {
                value = sshUser;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sslmode"))
            {
                value = sslMode;
                return true;
            }
            if (0 == NameComparer.Compare(name, "sslservercert"))
            {
                value = sslServerCert;
                return true;
            }
            if (0 == NameComparer.Compare(name, "ssoexchangeurl"))
            {
                value = ssoExchangeUrl;
                return true;
            }
            if (0 == NameComparer.Compare(name, "ssologinurl"))
            {
                value = ssoLoginUrl;
                return true;
            }
            if (0 == NameComparer.Compare(name, "ssoproperties"))
            {
                value = ssoProperties;
                return true;
            }
            if (0 == NameComparer.Compare(name, "storagebaseurl"))
            {
                value = storageBaseUrl;
                return true;
            }
            if (0 == NameComparer.Compare(name, "temporarytokenduration"))
            {
                // Returns a string, "3600" after a reset, so (int)value fails. A caller that needs
                // a number must parse the text.
                value = temporaryTokenDuration;
                return true;
            }
            if (0 == NameComparer.Compare(name, "timeout"))
            {
                // Returns timeout as a boxed Int32, 60 after a reset.
                value = timeout;
                return true;
            }
            if (0 == NameComparer.Compare(name, "typedetectionscheme"))
            {
                value = typeDetectionScheme;
                return true;
            }
            if (0 == NameComparer.Compare(name, "uri"))
            {
                value = uri;
                return true;
            }
            if (0 == NameComparer.Compare(name, "usefastinsert"))
            {
                value = useFastInsert;
                return true;
            }
            if (0 == NameComparer.Compare(name, "uselakeformation"))
            {
                value = useLakeFormation;
                return true;
            }
            if (0 == NameComparer.Compare(name, "user"))
            {
                value = user;
                return true;
            }
            if (0 == NameComparer.Compare(name, "usevirtualhosting"))
            {
                value = useVirtualHosting;
                return true;
            }
            if (0 == NameComparer.Compare(name, "verbosity"))
            {
                value = verbosity;
                return true;
            }
            // No lowercase spelling matched, so value remains the null assigned at the start.
            return false;
        }

        /// <summary>
        /// Matches the name against the same lowercase compact spellings as TryGetProperty. It
        /// converts value with System.Convert to the field's type, stores it and returns true. No
        /// range or allowed-value check is made, so any string, boolean or Int32 is stored as
        /// given. If no branch matches, it returns false without touching any field. A failed
        /// conversion throws out of the method instead of returning false, and the field keeps its
        /// old value because the assignment never runs.
        /// </summary>
        public override bool TrySetProperty(string name, object value)
        {
            if (0 == NameComparer.Compare(name, "accesskey"))
            {
                // Convert.ToString turns null into the empty string and other objects into their
                // text: 42 becomes "42" and true becomes "True". TryGetProperty and
                // FillPropertyDictionary later read that result.
                accessKey = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "aggregatefiles"))
            {
                // Convert.ToBoolean accepts booleans, numbers and the strings "True" and "False".
                // For numbers, 0 is false and any other value is true, so 2 gives true. The
                // strings match in any letter case. Null gives false, and a string such as "yes"
                // or "1" throws FormatException.
                aggregateFiles = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "allowformula"))
            {
                allowFormula = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "authscheme"))
            {
                authScheme = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsaccesskey"))
            {
                awsAccessKey = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsexternalid"))
            {
                awsExternalId = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsprincipalarn"))
            {
                awsPrincipalArn = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsregion"))
            {
                // Passing null stores "" instead of the "NORTHERNVIRGINIA" default, because
                // Convert.ToString maps null to empty. TryResetProperty("AWS Region") is what
                // restores the default.
                awsRegion = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "awsrolearn"))
            {
                awsRoleArn = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "awssecretkey"))
            {
                awsSecretKey = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "awssessiontoken"))
            {
                awsSessionToken = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "azureaccesskey"))
            {
                azureAccessKey = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "azureenvironment"))
            {
                azureEnvironment = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "azuresharedaccesssignature"))
            {
                azureSharedAccessSignature = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "azurestorageaccount"))
            {
                azureStorageAccount = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "azuretenant"))
            {
                azureTenant = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "browsableschemas"))
            {
                browsableSchemas = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "bufferchanges"))
            {
                // Leading and trailing whitespace is trimmed, so " true " gives true, while "t"
                // throws FormatException and leaves bufferChanges unchanged.
                bufferChanges = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "charset"))
            {
                // Any text is stored, including names that no encoding uses. Nothing here
                // validates the charset.
                charset = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "clientculture"))
            {
                clientCulture = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "connectiontype"))
            {
                connectionType = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "culture"))
            {
                culture = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "customheaders"))
            {
                customHeaders = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "customurlparams"))
            {
                customUrlParams = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "definetables"))
            {
                defineTables = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "emptyvaluemode"))
            {
                emptyValueMode = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "enableoledbcompatibility"))
            {
                enableOleDbCompatibility = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "excelfile"))
            {
                excelFile = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "folderid"))
            {
                folderId = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "hascrosssheetreferences"))
            {
                hasCrossSheetReferences = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "header"))
            {
                // header is a string field, so a boolean true stored here becomes "True", while
                // the reset default is lowercase "true". The two strings differ in case, so an
                // ordinal comparison between them fails.
                header = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "ignorecalcerror"))
            {
                ignoreCalcError = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "includecustomnames"))
            {
                includeCustomNames = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "includedropboxteamresources"))
            {
                includeDropboxTeamResources = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "includeitemsfromalldrives"))
            {
                includeItemsFromAllDrives = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "includesubdirectories"))
            {
                includeSubdirectories = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "maxrows"))
            {
                // Convert.ToInt32 rounds floating values to the nearest integer with ties to even,
                // so 2.5 gives 2 and 3.5 gives 4. The string "2.5" throws FormatException, a long
                // such as 3000000000 throws OverflowException, and null gives 0.
                maxRows = System.Convert.ToInt32(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "metadatadiscoveryuri"))
            {
                metadataDiscoveryUri = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "mfaserialnumber"))
            {
                mfaSerialNumber = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "mfatoken"))
            {
                mfaToken = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "nullvaluemode"))
            {
                nullValueMode = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "nullvalues"))
            {
                nullValues = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthaccesstokenurl"))
            {
                oauthAccessTokenUrl = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthauthorizationurl"))
            {
                oauthAuthorizationUrl = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthgranttype"))
            {
                oauthGrantType = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcert"))
            {
                oauthJwtCert = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcertpassword"))
            {
                oauthJwtCertPassword = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcertsubject"))
            {
                oauthJwtCertSubject = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtcerttype"))
            {
                oauthJwtCertType = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtissuer"))
            {
                oauthJwtIssuer = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthjwtsubject"))
            {
                oauthJwtSubject = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oauthpasswordgrantmode"))
            {
                oauthPasswordGrantMode = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "oraclenamespace"))
            {
                oracleNamespace = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "orientation"))
            {
                orientation = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "password"))
            {
                // The password is copied as whatever text Convert.ToString produces. Null gives
                // "", which is the same as the reset value.
                password = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "projectid"))
            {
                projectId = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "pseudocolumns"))
            {
                pseudoColumns = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "recalculate"))
            {
                recalculate = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "region"))
            {
                region = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "rowscandepth"))
            {
                // Zero and negative values are stored unchanged, so "-5" gives -5. This class
                // keeps no lower bound for rowScanDepth.
                rowScanDepth = System.Convert.ToInt32(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "scope"))
            {
                scope = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "secretkey"))
            {
                secretKey = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sharepointedition"))
            {
                sharePointEdition = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "showemptyrows"))
            {
                showEmptyRows = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "skiptop"))
            {
                // An integer 3 or the string "3" both store 3. The string " 3 " also works, since
                // integer parsing allows surrounding whitespace.
                skipTop = System.Convert.ToInt32(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshauthmode"))
            {
                sshAuthMode = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcert"))
            {
                sshClientCert = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcertpassword"))
            {
                sshClientCertPassword = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcertsubject"))
            {
                sshClientCertSubject = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshclientcerttype"))
            {
                sshClientCertType = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshpassword"))
            {
                sshPassword = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sshuser"))
            {
                sshUser = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sslmode"))
            {
                sslMode = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "sslservercert"))
            {
                sslServerCert = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "ssoexchangeurl"))
            {
                ssoExchangeUrl = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "ssologinurl"))
            {
                ssoLoginUrl = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "ssoproperties"))
            {
                ssoProperties = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "storagebaseurl"))
            {
                storageBaseUrl = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "temporarytokenduration"))
            {
                // temporaryTokenDuration is text, so the integer 7200 is stored as "7200". A
                // non-numeric string is kept as it is, because nothing here parses it.
                temporaryTokenDuration = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "timeout"))
            {
                // "30" gives 30, while "30s" throws FormatException. Null gives 0, not the default
                // 60; TryResetProperty("Timeout") restores 60.
                timeout = System.Convert.ToInt32(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "typedetectionscheme"))
            {
                typeDetectionScheme = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "uri"))
            {
                uri = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "usefastinsert"))
            {
                useFastInsert = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "uselakeformation"))
            {
                useLakeFormation = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "user"))
            {
                user = System.Convert.ToString(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "usevirtualhosting"))
            {
                // Setting false overrides the true default. Null also gives false, because
                // Convert.ToBoolean(null) returns false, so null is not a way to restore this
                // default.
                useVirtualHosting = System.Convert.ToBoolean(value);
                return true;
            }
            if (0 == NameComparer.Compare(name, "verbosity"))
            {
                // The integer 3 is stored as "3", and the boolean true as "True". The text is kept
                // without checking that it is a level.
                verbosity = System.Convert.ToString(value);
                return true;
            }
            // No lowercase spelling matched, so no field was written and no conversion ran.
            return false;
        }

        /// <summary>
        /// Maps either the compact or the spaced spelling of a setting to its spaced display form,
        /// so "MaxRows" and "Max Rows" both give "Max Rows". For a name it does not recognise, it
        /// returns the empty string, not null or the input. The result is the spelling
        /// TryResetProperty tests and GetPropertyNames lists, so it can normalise a name before a
        /// single reset.
        /// </summary>
        public override string GetCanonicalName(string name)
        {
            // Each branch returns the display literal whichever operand matched. The result is the
            // literal as written here, not the caller's spelling, so "accesskey" gives "Access
            // Key" if NameComparer matches it at all.
            if (0 == NameComparer.Compare(name, "AccessKey") || 0 == NameComparer.Compare(name, "Access Key"))
            {
                return "Access Key";
            }
            if (0 == NameComparer.Compare(name, "AggregateFiles") || 0 == NameComparer.Compare(name, "Aggregate Files"))
            {
                return "Aggregate Files";
            }
            if (0 == NameComparer.Compare(name, "AllowFormula") || 0 == NameComparer.Compare(name, "Allow Formula"))
            {
                return "Allow Formula";
            }
            if (0 == NameComparer.Compare(name, "AuthScheme") || 0 == NameComparer.Compare(name, "Auth Scheme"))
            {
                return "Auth Scheme";
            }
            if (0 == NameComparer.Compare(name, "AWSAccessKey") || 0 == NameComparer.Compare(name, "AWS Access Key"))
            {
                return "AWS Access Key";
            }
            if (0 == NameComparer.Compare(name, "AWSExternalId") || 0 == NameComparer.Compare(name, "AWS External Id"))
            {
                return "AWS External Id";
            }
            if (0 == NameComparer.Compare(name, "AWSPrincipalARN") || 0 == NameComparer.Compare(name, "AWS Principal ARN"))
            {
                return "AWS Principal ARN";
            }
            if (0 == NameComparer.Compare(name, "AWSRegion") || 0 == NameComparer.Compare(name, "AWS Region"))
            {
                return "AWS Region";
            }
            if (0 == NameComparer.Compare(name, "AWSRoleARN") || 0 == NameComparer.Compare(name, "AWS Role ARN"))
            {
                return "AWS Role ARN";
            }
            if (0 == NameComparer.Compare(name, "AWSSecretKey") || 0 == NameComparer.Compare(name, "AWS Secret Key"))
            {
                return "AWS Secret Key";
            }
            if (0 == NameComparer.Compare(name, "AWSSessionToken") || 0 == NameComparer.Compare(name, "AWS Session Token"))
            {
                return "AWS Session Token";
            }
            if (0 == NameComparer.Compare(name, "AzureAccessKey") || 0 == NameComparer.Compare(name, "Azure Access Key"))
            {
                return "Azure Access Key";
            }
            if (0 == NameComparer.Compare(name, "AzureEnvironment") || 0 == NameComparer.Compare(name, "Azure Environment"))
            {
                return "Azure Environment";
            }
            if (0 == NameComparer.Compare(name, "AzureSharedAccessSignature") || 0 == NameComparer.Compare(name, "Azure Shared Access Signature"))
            {
                return "Azure Shared Access Signature";
            }
            if (0 == NameComparer.Compare(name, "AzureStorageAccount") || 0 == NameComparer.Compare(name, "Azure Storage Account"))
            {
                return "Azure Storage Account";
            }
            if (0 == NameComparer.Compare(name, "AzureTenant") || 0 == NameComparer.Compare(name, "Azure Tenant"))
            {
                return "Azure Tenant";
            }
            if (0 == NameComparer.Compare(name, "BrowsableSchemas") || 0 == NameComparer.Compare(name, "Browsable Schemas"))
            {
                return "Browsable Schemas";
            }
            if (0 == NameComparer.Compare(name, "BufferChanges") || 0 == NameComparer.Compare(name, "Buffer Changes"))
            {
                return "Buffer Changes";
            }
            // For one-word names, the compact spelling, the display spelling and the returned
            // string are the same literal.
            if (0 == NameComparer.Compare(name, "Charset") || 0 == NameComparer.Compare(name, "Charset"))
            {
                return "Charset";
            }
            if (0 == NameComparer.Compare(name, "ClientCulture") || 0 == NameComparer.Compare(name, "Client Culture"))
            {
                return "Client Culture";
            }
            if (0 == NameComparer.Compare(name, "ConnectionType") || 0 == NameComparer.Compare(name, "Connection Type"))
            {
                return "Connection Type";
            }
            if (0 == NameComparer.Compare(name, "Culture") || 0 == NameComparer.Compare(name, "Culture"))
            {
                return "Culture";
            }
            if (0 == NameComparer.Compare(name, "CustomHeaders") || 0 == NameComparer.Compare(name, "Custom Headers"))
            {
                return "Custom Headers";
            }
            if (0 == NameComparer.Compare(name, "CustomUrlParams") || 0 == NameComparer.Compare(name, "Custom Url Params"))
            {
                return "Custom Url Params";
            }
            if (0 == NameComparer.Compare(name, "DefineTables") || 0 == NameComparer.Compare(name, "Define Tables"))
            {
                return "Define Tables";
            }
            if (0 == NameComparer.Compare(name, "EmptyValueMode") || 0 == NameComparer.Compare(name, "Empty Value Mode"))
            {
                return "Empty Value Mode";
            }
            if (0 == NameComparer.Compare(name, "EnableOleDbCompatibility") || 0 == NameComparer.Compare(name, "Enable Ole Db Compatibility"))
            {
                return "Enable Ole Db Compatibility";
            }
            if (0 == NameComparer.Compare(name, "ExcelFile") || 0 == NameComparer.Compare(name, "Excel File"))
            {
                return "Excel File";
            }
            if (0 == NameComparer.Compare(name, "FolderId") || 0 == NameComparer.Compare(name, "Folder Id"))
            {
                return "Folder Id";
            }
            if (0 == NameComparer.Compare(name, "HasCrossSheetReferences") || 0 == NameComparer.Compare(name, "Has Cross Sheet References"))
            {
                return "Has Cross Sheet References";
            }
            if (0 == NameComparer.Compare(name, "Header") || 0 == NameComparer.Compare(name, "Header"))
            {
                return "Header";
            }
            if (0 == NameComparer.Compare(name, "IgnoreCalcError") || 0 == NameComparer.Compare(name, "Ignore Calc Error"))
            {
                return "Ignore Calc Error";
            }
            if (0 == NameComparer.Compare(name, "IncludeCustomNames") || 0 == NameComparer.Compare(name, "Include Custom Names"))
            {
                return "Include Custom Names";
            }
            if (0 == NameComparer.Compare(name, "IncludeDropboxTeamResources") || 0 == NameComparer.Compare(name, "Include Dropbox Team Resources"))
            {
                return "Include Dropbox Team Resources";
            }
            if (0 == NameComparer.Compare(name, "IncludeItemsFromAllDrives") || 0 == NameComparer.Compare(name, "Include Items From All Drives"))
            {
                return "Include Items From All Drives";
            }
            if (0 == NameComparer.Compare(name, "IncludeSubdirectories") || 0 == NameComparer.Compare(name, "Include Subdirectories"))
            {
                return "Include Subdirectories";
            }
            if (0 == NameComparer.Compare(name, "MaxRows") || 0 == NameComparer.Compare(name, "Max Rows"))
            {
                return "Max Rows";
            }
            if (0 == NameComparer.Compare(name, "MetadataDiscoveryURI") || 0 == NameComparer.Compare(name, "Metadata Discovery URI"))
            {
                return "Metadata Discovery URI";
            }
            if (0 == NameComparer.Compare(name, "MFASerialNumber") || 0 == NameComparer.Compare(name, "MFA Serial Number"))
            {
                return "MFA Serial Number";
            }
            if (0 == NameComparer.Compare(name, "MFAToken") || 0 == NameComparer.Compare(name, "MFA Token"))
            {
                return "MFA Token";
            }
            if (0 == NameComparer.Compare(name, "NullValueMode") || 0 == NameComparer.Compare(name, "Null Value Mode"))
            {
                return "Null Value Mode";
            }
            if (0 == NameComparer.Compare(name, "NullValues") || 0 == NameComparer.Compare(name, "Null Values"))
            {
                return "Null Values";
            }
            if (0 == NameComparer.Compare(name, "OAuthAccessTokenURL") || 0 == NameComparer.Compare(name, "OAuth Access Token URL"))
            {
                return "OAuth Access Token URL";
            }
            if (0 == NameComparer.Compare(name, "OAuthAuthorizationURL") || 0 == NameComparer.Compare(name, "OAuth Authorization URL"))
            {
                return "OAuth Authorization URL";
            }
            if (0 == NameComparer.Compare(name, "OAuthGrantType") || 0 == NameComparer.Compare(name, "OAuth Grant Type"))
            {
                return "OAuth Grant Type";
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCert") || 0 == NameComparer.Compare(name, "OAuth JWT Cert"))
            {
                return "OAuth JWT Cert";
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCertPassword") || 0 == NameComparer.Compare(name, "OAuth JWT Cert Password"))
            {
                return "OAuth JWT Cert Password";
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCertSubject") || 0 == NameComparer.Compare(name, "OAuth JWT Cert Subject"))
            {
                return "OAuth JWT Cert Subject";
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTCertType") || 0 == NameComparer.Compare(name, "OAuth JWT Cert Type"))
            {
                return "OAuth JWT Cert Type";
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTIssuer") || 0 == NameComparer.Compare(name, "OAuth JWT Issuer"))
            {
                return "OAuth JWT Issuer";
            }
            if (0 == NameComparer.Compare(name, "OAuthJWTSubject") || 0 == NameComparer.Compare(name, "OAuth JWT Subject"))
            {
                return "OAuth JWT Subject";
            }
            if (0 == NameComparer.Compare(name, "OAuthPasswordGrantMode") || 0 == NameComparer.Compare(name, "OAuth Password Grant Mode"))
            {
                return "OAuth Password Grant Mode";
            }
            if (0 == NameComparer.Compare(name, "OracleNamespace") || 0 == NameComparer.Compare(name, "Oracle Namespace"))
            {
                return "Oracle Namespace";
            }
            if (0 == NameComparer.Compare(name, "Orientation") || 0 == NameComparer.Compare(name, "Orientation"))
            {
                return "Orientation";
            }
            if (0 == NameComparer.Compare(name, "Password") || 0 == NameComparer.Compare(name, "Password"))
            {
                return "Password";
            }
            if (0 == NameComparer.Compare(name, "ProjectId") || 0 == NameComparer.Compare(name, "Project Id"))
            {
                return "Project Id";
            }
            if (0 == NameComparer.Compare(name, "PseudoColumns") || 0 == NameComparer.Compare(name, "Pseudo Columns"))
            {
                return "Pseudo Columns";
            }
            if (0 == NameComparer.Compare(name, "Recalculate") || 0 == NameComparer.Compare(name, "Recalculate"))
            {
                return "Recalculate";
            }
            if (0 == NameComparer.Compare(name, "Region") || 0 == NameComparer.Compare(name, "Region"))
            {
                return "Region";
            }
            if (0 == NameComparer.Compare(name, "RowScanDepth") || 0 == NameComparer.Compare(name, "Row Scan Depth"))
            {
                return "Row Scan Depth";
            }
            if (0 == NameComparer.Compare(name, "Scope") || 0 == NameComparer.Compare(name, "Scope"))
            {
                return "Scope";
            }
            if (0 == NameComparer.Compare(name, "SecretKey") || 0 == NameComparer.Compare(name, "Secret Key"))
            {
                return "Secret Key";
            }
            // Returns "Share Point Edition" with the inner space, so a compact "SharePointEdition"
            // comes back spaced out.
            if (0 == NameComparer.Compare(name, "SharePointEdition") || 0 == NameComparer.Compare(name, "Share Point Edition"))
            {
                return "Share Point Edition";
            }
            if (0 == NameComparer.Compare(name, "ShowEmptyRows") || 0 == NameComparer.Compare(name, "Show Empty Rows"))
            {
                return "Show Empty Rows";
            }
            if (0 == NameComparer.Compare(name, "SkipTop") || 0 == NameComparer.Compare(name, "Skip Top"))
            {
                return "Skip Top";
            }
            if (0 == NameComparer.Compare(name, "SSHAuthMode") || 0 == NameComparer.Compare(name, "SSH Auth Mode"))
            {
                return "SSH Auth Mode";
            }
            if (0 == NameComparer.Compare(name, "SSHClientCert") || 0 == NameComparer.Compare(name, "SSH Client Cert"))
            {
                return "SSH Client Cert";
            }
            if (0 == NameComparer.Compare(name, "SSHClientCertPassword") || 0 == NameComparer.Compare(name, "SSH Client Cert Password"))
            {
                return "SSH Client Cert Password";
            }
            if (0 == NameComparer.Compare(name, "SSHClientCertSubject") || 0 == NameComparer.Compare(name, "SSH Client Cert Subject"))
            {
                return "SSH Client Cert Subject";
            }
            if (0 == NameComparer.Compare(name, "SSHClientCertType") || 0 == NameComparer.Compare(name, "SSH Client Cert Type"))
            {
                return "SSH Client Cert Type";
            }
            if (0 == NameComparer.Compare(name, "SSHPassword") || 0 == NameComparer.Compare(name, "SSH Password"))
            {
                return "SSH Password";
            }
            if (0 == NameComparer.Compare(name, "SSHUser") || 0 == NameComparer.Compare(name, "SSH User"))
            {
                return "SSH User";
            }
            if (0 == NameComparer.Compare(name, "SSLMode") || 0 == NameComparer.Compare(name, "SSL Mode"))
            {
                return "SSL Mode";
            }
            if (0 == NameComparer.Compare(name, "SSLServerCert") || 0 == NameComparer.Compare(name, "SSL Server Cert"))
            {
                return "SSL Server Cert";
            }
            if (0 == NameComparer.Compare(name, "SSOExchangeUrl") || 0 == NameComparer.Compare(name, "SSO Exchange Url"))
            {
                return "SSO Exchange Url";
            }
            if (0 == NameComparer.Compare(name, "SSOLoginURL") || 0 == NameComparer.Compare(name, "SSO Login URL"))
            {
                return "SSO Login URL";
            }
            if (0 == NameComparer.Compare(name, "SSOProperties") || 0 == NameComparer.Compare(name, "SSO Properties"))
            {
                return "SSO Properties";
            }
            if (0 == NameComparer.Compare(name, "StorageBaseURL") || 0 == NameComparer.Compare(name, "Storage Base URL"))
            {
                return "Storage Base URL";
            }
            if (0 == NameComparer.Compare(name, "TemporaryTokenDuration") || 0 == NameComparer.Compare(name, "Temporary Token Duration"))
            {
                return "Temporary Token Duration";
            }
            if (0 == NameComparer.Compare(name, "Timeout") || 0 == NameComparer.Compare(name, "Timeout"))
            {
                return "Timeout";
            }
            if (0 == NameComparer.Compare(name, "TypeDetectionScheme") || 0 == NameComparer.Compare(name, "Type Detection Scheme"))
            {
                return "Type Detection Scheme";
            }
            // "URI" maps to itself. Its lowercase form "uri" is what TryGetProperty and
            // TrySetProperty compare against.
            if (0 == NameComparer.Compare(name, "URI") || 0 == NameComparer.Compare(name, "URI"))
            {
                return "URI";
            }
            if (0 == NameComparer.Compare(name, "UseFastInsert") || 0 == NameComparer.Compare(name, "Use Fast Insert"))
            {
                return "Use Fast Insert";
            }
            if (0 == NameComparer.Compare(name, "UseLakeFormation") || 0 == NameComparer.Compare(name, "Use Lake Formation"))
            {
                return "Use Lake Formation";
            }
            if (0 == NameComparer.Compare(name, "User") || 0 == NameComparer.Compare(name, "User"))
            {
                return "User";
            }
            if (0 == NameComparer.Compare(name, "UseVirtualHosting") || 0 == NameComparer.Compare(name, "Use Virtual Hosting"))
            {
                return "Use Virtual Hosting";
            }
            if (0 == NameComparer.Compare(name, "Verbosity") || 0 == NameComparer.Compare(name, "Verbosity"))
            {
                return "Verbosity";
            }
            // An empty result means no setting matched. Callers can test for "" the same way they
            // test for IsKnownProperty returning false.
            return "";
        }

        /// <summary>
        /// Copies every setting into properties as text, skipping any setting whose key is already
        /// present, so entries put there before this call win over the values held here. Booleans
        /// become "True" or "False". Integers go through Int32.ToString, which uses the current
        /// culture, so maxRows gives "-1" after a reset where the negative sign is a hyphen. String
        /// fields pass through ToString unchanged, so a null string field would throw
        /// NullReferenceException at its line.
        /// </summary>
        public override void FillPropertyDictionary(PropertyDictionary properties)
        {
            // The presence check uses AttributeMatcher.ToKey("AccessKey") and Put stores under
            // AttributeMatcher.ToName("AccessKey"). Both are derived from the same compact
            // spelling, so a change to that spelling must be made in both calls on the line.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AccessKey"))) properties.Put(AttributeMatcher.ToName("AccessKey"), accessKey.ToString());
            // aggregateFiles gives "False" after a reset, capitalised as Boolean.ToString writes
            // it.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AggregateFiles"))) properties.Put(AttributeMatcher.ToName("AggregateFiles"), aggregateFiles.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AllowFormula"))) properties.Put(AttributeMatcher.ToName("AllowFormula"), allowFormula.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AuthScheme"))) properties.Put(AttributeMatcher.ToName("AuthScheme"), authScheme.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AWSAccessKey"))) properties.Put(AttributeMatcher.ToName("AWSAccessKey"), awsAccessKey.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AWSExternalId"))) properties.Put(AttributeMatcher.ToName("AWSExternalId"), awsExternalId.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AWSPrincipalARN"))) properties.Put(AttributeMatcher.ToName("AWSPrincipalARN"), awsPrincipalArn.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AWSRegion"))) properties.Put(AttributeMatcher.ToName("AWSRegion"), awsRegion.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AWSRoleARN"))) properties.Put(AttributeMatcher.ToName("AWSRoleARN"), awsRoleArn.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AWSSecretKey"))) properties.Put(AttributeMatcher.ToName("AWSSecretKey"), awsSecretKey.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AWSSessionToken"))) properties.Put(AttributeMatcher.ToName("AWSSessionToken"), awsSessionToken.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AzureAccessKey"))) properties.Put(AttributeMatcher.ToName("AzureAccessKey"), azureAccessKey.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AzureEnvironment"))) properties.Put(AttributeMatcher.ToName("AzureEnvironment"), azureEnvironment.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AzureSharedAccessSignature"))) properties.Put(AttributeMatcher.ToName("AzureSharedAccessSignature"), azureSharedAccessSignature.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AzureStorageAccount"))) properties.Put(AttributeMatcher.ToName("AzureStorageAccount"), azureStorageAccount.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("AzureTenant"))) properties.Put(AttributeMatcher.ToName("AzureTenant"), azureTenant.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("BrowsableSchemas"))) properties.Put(AttributeMatcher.ToName("BrowsableSchemas"), browsableSchemas.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("BufferChanges"))) properties.Put(AttributeMatcher.ToName("BufferChanges"), bufferChanges.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Charset"))) properties.Put(AttributeMatcher.ToName("Charset"), charset.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("ClientCulture"))) properties.Put(AttributeMatcher.ToName("ClientCulture"), clientCulture.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("ConnectionType"))) properties.Put(AttributeMatcher.ToName("ConnectionType"), connectionType.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Culture"))) properties.Put(AttributeMatcher.ToName("Culture"), culture.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("CustomHeaders"))) properties.Put(AttributeMatcher.ToName("CustomHeaders"), customHeaders.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("CustomUrlParams"))) properties.Put(AttributeMatcher.ToName("CustomUrlParams"), customUrlParams.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("DefineTables"))) properties.Put(AttributeMatcher.ToName("DefineTables"), defineTables.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("EmptyValueMode"))) properties.Put(AttributeMatcher.ToName("EmptyValueMode"), emptyValueMode.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("EnableOleDbCompatibility"))) properties.Put(AttributeMatcher.ToName("EnableOleDbCompatibility"), enableOleDbCompatibility.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("ExcelFile"))) properties.Put(AttributeMatcher.ToName("ExcelFile"), excelFile.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("FolderId"))) properties.Put(AttributeMatcher.ToName("FolderId"), folderId.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("HasCrossSheetReferences"))) properties.Put(AttributeMatcher.ToName("HasCrossSheetReferences"), hasCrossSheetReferences.ToString());
            // header exports its stored text, "true" in lowercase by default, while the boolean
            // lines around it export "True" or "False".
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Header"))) properties.Put(AttributeMatcher.ToName("Header"), header.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("IgnoreCalcError"))) properties.Put(AttributeMatcher.ToName("IgnoreCalcError"), ignoreCalcError.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("IncludeCustomNames"))) properties.Put(AttributeMatcher.ToName("IncludeCustomNames"), includeCustomNames.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("IncludeDropboxTeamResources"))) properties.Put(AttributeMatcher.ToName("IncludeDropboxTeamResources"), includeDropboxTeamResources.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("IncludeItemsFromAllDrives"))) properties.Put(AttributeMatcher.ToName("IncludeItemsFromAllDrives"), includeItemsFromAllDrives.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("IncludeSubdirectories"))) properties.Put(AttributeMatcher.ToName("IncludeSubdirectories"), includeSubdirectories.ToString());
            // maxRows is written as decimal text, so -1 after a reset and, for example, 500 once
            // set.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("MaxRows"))) properties.Put(AttributeMatcher.ToName("MaxRows"), maxRows.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("MetadataDiscoveryURI"))) properties.Put(AttributeMatcher.ToName("MetadataDiscoveryURI"), metadataDiscoveryUri.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("MFASerialNumber"))) properties.Put(AttributeMatcher.ToName("MFASerialNumber"), mfaSerialNumber.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("MFAToken"))) properties.Put(AttributeMatcher.ToName("MFAToken"), mfaToken.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("NullValueMode"))) properties.Put(AttributeMatcher.ToName("NullValueMode"), nullValueMode.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("NullValues"))) properties.Put(AttributeMatcher.ToName("NullValues"), nullValues.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthAccessTokenURL"))) properties.Put(AttributeMatcher.ToName("OAuthAccessTokenURL"), oauthAccessTokenUrl.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthAuthorizationURL"))) properties.Put(AttributeMatcher.ToName("OAuthAuthorizationURL"), oauthAuthorizationUrl.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthGrantType"))) properties.Put(AttributeMatcher.ToName("OAuthGrantType"), oauthGrantType.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthJWTCert"))) properties.Put(AttributeMatcher.ToName("OAuthJWTCert"), oauthJwtCert.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthJWTCertPassword"))) properties.Put(AttributeMatcher.ToName("OAuthJWTCertPassword"), oauthJwtCertPassword.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthJWTCertSubject"))) properties.Put(AttributeMatcher.ToName("OAuthJWTCertSubject"), oauthJwtCertSubject.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthJWTCertType"))) properties.Put(AttributeMatcher.ToName("OAuthJWTCertType"), oauthJwtCertType.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthJWTIssuer"))) properties.Put(AttributeMatcher.ToName("OAuthJWTIssuer"), oauthJwtIssuer.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthJWTSubject"))) properties.Put(AttributeMatcher.ToName("OAuthJWTSubject"), oauthJwtSubject.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OAuthPasswordGrantMode"))) properties.Put(AttributeMatcher.ToName("OAuthPasswordGrantMode"), oauthPasswordGrantMode.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("OracleNamespace"))) properties.Put(AttributeMatcher.ToName("OracleNamespace"), oracleNamespace.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Orientation"))) properties.Put(AttributeMatcher.ToName("Orientation"), orientation.ToString());
            // The password is copied as plain text, like every other entry, unless the dictionary
            // already holds a key for it.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Password"))) properties.Put(AttributeMatcher.ToName("Password"), password.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("ProjectId"))) properties.Put(AttributeMatcher.ToName("ProjectId"), projectId.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("PseudoColumns"))) properties.Put(AttributeMatcher.ToName("PseudoColumns"), pseudoColumns.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Recalculate"))) properties.Put(AttributeMatcher.ToName("Recalculate"), recalculate.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Region"))) properties.Put(AttributeMatcher.ToName("Region"), region.ToString());
            // rowScanDepth gives "15" after a reset.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("RowScanDepth"))) properties.Put(AttributeMatcher.ToName("RowScanDepth"), rowScanDepth.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Scope"))) properties.Put(AttributeMatcher.ToName("Scope"), scope.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SecretKey"))) properties.Put(AttributeMatcher.ToName("SecretKey"), secretKey.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SharePointEdition"))) properties.Put(AttributeMatcher.ToName("SharePointEdition"), sharePointEdition.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("ShowEmptyRows"))) properties.Put(AttributeMatcher.ToName("ShowEmptyRows"), showEmptyRows.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SkipTop"))) properties.Put(AttributeMatcher.ToName("SkipTop"), skipTop.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSHAuthMode"))) properties.Put(AttributeMatcher.ToName("SSHAuthMode"), sshAuthMode.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSHClientCert"))) properties.Put(AttributeMatcher.ToName("SSHClientCert"), sshClientCert.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSHClientCertPassword"))) properties.Put(AttributeMatcher.ToName("SSHClientCertPassword"), sshClientCertPassword.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSHClientCertSubject"))) properties.Put(AttributeMatcher.ToName("SSHClientCertSubject"), sshClientCertSubject.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSHClientCertType"))) properties.Put(AttributeMatcher.ToName("SSHClientCertType"), sshClientCertType.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSHPassword"))) properties.Put(AttributeMatcher.ToName("SSHPassword"), sshPassword.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSHUser"))) properties.Put(AttributeMatcher.ToName("SSHUser"), sshUser.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSLMode"))) properties.Put(AttributeMatcher.ToName("SSLMode"), sslMode.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSLServerCert"))) properties.Put(AttributeMatcher.ToName("SSLServerCert"), sslServerCert.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSOExchangeUrl"))) properties.Put(AttributeMatcher.ToName("SSOExchangeUrl"), ssoExchangeUrl.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSOLoginURL"))) properties.Put(AttributeMatcher.ToName("SSOLoginURL"), ssoLoginUrl.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("SSOProperties"))) properties.Put(AttributeMatcher.ToName("SSOProperties"), ssoProperties.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("StorageBaseURL"))) properties.Put(AttributeMatcher.ToName("StorageBaseURL"), storageBaseUrl.ToString());
            // temporaryTokenDuration is already a string, so "3600" is copied exactly as stored.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("TemporaryTokenDuration"))) properties.Put(AttributeMatcher.ToName("TemporaryTokenDuration"), temporaryTokenDuration.ToString());
            // timeout gives "60" after a reset.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Timeout"))) properties.Put(AttributeMatcher.ToName("Timeout"), timeout.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("TypeDetectionScheme"))) properties.Put(AttributeMatcher.ToName("TypeDetectionScheme"), typeDetectionScheme.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("URI"))) properties.Put(AttributeMatcher.ToName("URI"), uri.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("UseFastInsert"))) properties.Put(AttributeMatcher.ToName("UseFastInsert"), useFastInsert.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("UseLakeFormation"))) properties.Put(AttributeMatcher.ToName("UseLakeFormation"), useLakeFormation.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("User"))) properties.Put(AttributeMatcher.ToName("User"), user.ToString());
            if (!properties.ContainsKey(AttributeMatcher.ToKey("UseVirtualHosting"))) properties.Put(AttributeMatcher.ToName("UseVirtualHosting"), useVirtualHosting.ToString());
            // The last of the 87 lines. A new setting must also get a line here, or it never
            // reaches the dictionary.
            if (!properties.ContainsKey(AttributeMatcher.ToKey("Verbosity"))) properties.Put(AttributeMatcher.ToName("Verbosity"), verbosity.ToString());
        }
    }
}
