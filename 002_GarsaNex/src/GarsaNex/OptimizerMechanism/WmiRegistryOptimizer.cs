/*
 * Applies registry changes on the local or a remote machine through the WMI StdRegProv class. A
 * constructor opens one ManagementScope and keeps its status code. Optimize reads a method name
 * and its parameters from a string dictionary. It routes to the public AddKey, DeleteValue or
 * DeleteKey, which split a full key path into a root hive and a subkey and call private overloads
 * that invoke StdRegProv methods; Load and Unload go to RegistryHelper instead. Results come back
 * as a bool plus an out error code and message, and for HKCU keys Optimize can repeat the same
 * change under the default-user path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using _Logger;
using GarsaNex.Common;

namespace GarsaNex.OptimizerMechanism
{
    class WmiRegistryOptimizer : IOptimizer
    {
        /// <summary>
        /// Shared scope bound to root\DEFAULT:StdRegProv. The constructors reset it to null when
        /// Connect fails, and each private StdRegProv helper checks for null before using it.
        /// </summary>
        ManagementScope m_msConnection = null;
        /// <summary>
        /// Status from the constructor's Connect call: 0 on success, otherwise the code from
        /// CommonHelper.GetErrorCode. It is reported as iErrorCode whenever m_msConnection is null.
        /// </summary>
        int m_iConnection;
        /// <summary>
        /// Machine name as passed in, or "." for the local machine. It is used in log text and
        /// handed to RegistryHelper for Load and Unload.
        /// </summary>
        string m_strMachineName;

        public WmiRegistryOptimizer(string strMachineName)
        {
            m_msConnection = null;
            // Domain, user and password are all null, so Connect sets no explicit credentials on
            // the connection options.
            m_iConnection = Connect(strMachineName, null, null, null);
            m_strMachineName = strMachineName;
            if (m_iConnection != 0)
            {
                // Connect assigns the scope before calling Connect on it, so a failure would leave
                // a scope that never connected. Nulling it here makes later operations stop early
                // and report m_iConnection.
                m_msConnection = null;
            }
        }

        public WmiRegistryOptimizer()
        {
            m_msConnection = null;
            // Same sequence as the named-machine constructor, with "." as the target.
            m_iConnection = Connect(".", null, null, null);
            m_strMachineName = ".";
            if (m_iConnection != 0)
            {
                m_msConnection = null;
            }
        }

        /// <summary>
        /// Maps a registry type name (exact, case-sensitive match) to the StdRegProv setter to
        /// invoke and the name of its value parameter. String types use sValue, while REG_BINARY,
        /// REG_DWORD and REG_QWORD use uValue; for example, REG_DWORD gives SetDWORDValue and
        /// uValue. An unrecognised type leaves both outputs as empty strings.
        /// </summary>
        void RegValueTypeToMethodName(string strValueType, out string strMethodName, out string strVeriableName)
        {
            strMethodName = string.Empty;
            strVeriableName = string.Empty;
            switch (strValueType)
            {
                case "REG_SZ":
                    strMethodName = "SetStringValue";
                    strVeriableName = "sValue";
                    break;
                case "REG_BINARY":
                    strMethodName = "SetBinaryValue";
                    strVeriableName = "uValue";
                    break;
                case "REG_DWORD":
                    strMethodName = "SetDWORDValue";
                    strVeriableName = "uValue";
                    break;
                case "REG_QWORD":
                    strMethodName = "SetQWORDValue";
                    strVeriableName = "uValue";
                    break;
                case "REG_EXPAND_SZ":
                    strMethodName = "SetExpandedStringValue";
                    strVeriableName = "sValue";
                    break;
                case "REG_MULTI_SZ":
                    strMethodName = "SetMultiStringValue";
                    strVeriableName = "sValue";
                    break;
            }
        }

        /// <summary>
        /// Builds ConnectionOptions with impersonation and privileges enabled, points the shared
        /// scope at \\machine\root\DEFAULT:StdRegProv and connects; for "." that path is
        /// \\.\root\DEFAULT:StdRegProv. It returns 0 on success. On any exception it logs and
        /// returns the code from CommonHelper.GetErrorCode, leaving m_msConnection assigned but
        /// unconnected.
        /// </summary>
        int Connect(string strMachineName, string strDmain, string strUser, string strPassword)
        {
            int iConnection = 0;
            try
            {
                ConnectionOptions coOption = new ConnectionOptions();
                coOption.Impersonation = ImpersonationLevel.Impersonate;
                coOption.Authentication = AuthenticationLevel.Default;
                coOption.EnablePrivileges = true;
                if (strUser != null)
                {
                    string strFulUser = strDmain;
                    if (strDmain != null) strFulUser = strFulUser + "\\";
                    strFulUser = strFulUser + strUser;
                    coOption.Username = strFulUser;
                }
                if (strPassword != null) coOption.Password = strPassword;

                m_msConnection = new ManagementScope();
                m_msConnection.Options = coOption;
                m_msConnection.Path = new ManagementPath(@"\\" + strMachineName + @"\root\DEFAULT:StdRegProv");
                m_msConnection.Connect();
                iConnection = 0;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Error, e);
                iConnection = CommonHelper.GetErrorCode(e);
            }
            return iConnection;
        }

        /// <summary>
        /// Removes one named value under uiRootKey\strKeyName via StdRegProv.DeleteValue. An empty
        /// value name returns false with iErrorCode 0, and a missing connection returns false with
        /// the stored connection code. A nonzero ReturnValue becomes iErrorCode and returns early,
        /// so the closing log line runs only on success or after an exception.
        /// </summary>
        bool DeleteValue(uint uiRootKey, string strKeyName, string strValueName, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = "";
            bool toReturn = false;
            try
            {
                if (string.IsNullOrEmpty(strValueName))
                {
                    iErrorCode = 0;
                    strErrorMessage = "There is no value provided to delete.";
                    _Logger.Logger.Write(iErrorCode + " : " + strErrorMessage);
                    return false;
                }
                if (m_msConnection == null)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to connect to WMI.";
                    iErrorCode = m_iConnection;
                    _Logger.Logger.Write(iErrorCode + " : " + strErrorMessage);
                    return false;
                }
                // A fresh ManagementClass is bound to the shared scope on every call, and the path
                // names the StdRegProv class whose methods are invoked.
                ManagementClass classInstance = new ManagementClass(m_msConnection,
                            new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());
                ManagementBaseObject inParams = classInstance.GetMethodParameters("DeleteValue");
                inParams["hDefKey"] = uiRootKey;
                inParams["sSubKeyName"] = strKeyName;
                inParams["sValueName"] = strValueName;
                ManagementBaseObject outParams = classInstance.InvokeMethod("DeleteValue", inParams, null);

                // StdRegProv reports its outcome in ReturnValue as a uint, with 0 meaning success;
                // the nonzero value is handed to the caller as the error code.
                uint result = (uint)outParams.Properties["ReturnValue"].Value;
                if (result != 0)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to delete value " + strValueName;
                    iErrorCode = (int)result;
                    return false;
                }

                toReturn = true;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(e.Message);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to delete a value " + strValueName + " for Key " + strKeyName;
                iErrorCode = CommonHelper.GetErrorCode(e);
            }
            _Logger.Logger.Write(iErrorCode + " : " + strErrorMessage);
            return toReturn;
        }

        /// <summary>
        /// Same flow as the private DeleteValue, but it invokes StdRegProv.DeleteKey on
        /// uiRootKey\strKeyName. An empty key name is refused with iErrorCode 0 before the
        /// connection is checked.
        /// </summary>
        bool DeleteKey(uint uiRootKey, string strKeyName, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = "";
            bool toReturn = false;
            try
            {
                if (string.IsNullOrEmpty(strKeyName))
                {
                    iErrorCode = 0;
                    strErrorMessage = "There is no key provided to delete.";
                    _Logger.Logger.Write(iErrorCode + " : " + strErrorMessage);
                    return false;
                }
                if (m_msConnection == null)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to connect to WMI.";
                    iErrorCode = m_iConnection;
                    _Logger.Logger.Write(iErrorCode + " : " + strErrorMessage);
                    return false;
                }
                ManagementClass classInstance = new ManagementClass(m_msConnection,
                            new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions()
                    );
                ManagementBaseObject inParams = classInstance.GetMethodParameters("DeleteKey");
                inParams["hDefKey"] = uiRootKey;
                inParams["sSubKeyName"] = strKeyName;
                ManagementBaseObject outParams = classInstance.InvokeMethod("DeleteKey", inParams, null);
                uint result = (uint)outParams.Properties["ReturnValue"].Value;
                if (result != 0)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to delete Key " + strKeyName;
                    iErrorCode = (int)result;
                    return false;
                }

                toReturn = true;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(e.Message);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to delete a Key " + strKeyName;
                iErrorCode = CommonHelper.GetErrorCode(e);
            }
            _Logger.Logger.Write(iErrorCode + " : " + strErrorMessage);
            return toReturn;
        }

        /// <summary>
        /// Writes in two phases: first CreateKey for uiRootKey\strKey, then, if a value name is
        /// given, the setter chosen from strValType. toReturn records that the key phase succeeded
        /// so the catch can say which phase failed. toReturnValue is what the end of the method
        /// returns, so reaching the end gives true only after both phases succeed. An empty value
        /// name returns true right after the key is created.
        /// </summary>
        bool AddKey(uint uiRootKey, string strKey, string strValueName, object objValue, string strValType, out int iErrorCode, out string strErrorMessage)
        {
            bool toReturn = false;
            bool toReturnValue = false;
            iErrorCode = 0;
            strErrorMessage = "";
            try
            {
                // Unlike the delete helpers, this early return writes no log line.
                if(m_msConnection == null)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to connect to WMI.";
                    iErrorCode = m_iConnection;
                    return false;
                }
                ManagementClass classInstance = new ManagementClass(m_msConnection, 
                            new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions()
                    );
                // 1. Set input parameters for the method
                ManagementBaseObject inParams =
                    classInstance.GetMethodParameters(MethodName.CreateKey.ToString());
                inParams["hDefKey"] = uiRootKey;
                inParams["sSubKeyName"] = strKey;

                // 2. Execute the method
                ManagementBaseObject outParams = classInstance.InvokeMethod(MethodName.CreateKey.ToString(), inParams, null);
                uint result = (uint)outParams.Properties["ReturnValue"].Value;
                if (result != 0)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to create key " + strKey;
                    iErrorCode = (int)result;
                    return false;
                }
                // From here on, an exception is reported as a failure to set the value rather than
                // to create the key.
                toReturn = true;

                if(string.IsNullOrEmpty(strValueName))
                {
                    _Logger.Logger.Write("Key " + strKey + " created successfully. There is no value to add in it.");
                    return true;
                }

                //3. Set method name and paremeter name for the method 
                string strMethodName = "SetStringValue";
                string strParamName = "sValue";
                if (!string.IsNullOrEmpty(strValType))
                {
                    RegValueTypeToMethodName(strValType, out strMethodName, out strParamName);
                }
                // 4. Set input parameters for the method
                ManagementBaseObject inParamss = classInstance.GetMethodParameters(strMethodName);
                inParamss["hDefKey"] = uiRootKey;
                inParamss["sSubKeyName"] = strKey;
                // The literal name "(Default)" is never sent as sValueName; that parameter is left
                // unset for it.
                if (!strValueName.Equals("(Default)")) inParamss["sValueName"] = strValueName;
                // objValue must already have the shape the setter expects, which GetValueOfType
                // produces as a string, uint, ulong, byte[] or string[].
                inParamss[strParamName] = objValue;

                // 5. Execute the method
                ManagementBaseObject outParamss = classInstance.InvokeMethod(strMethodName, inParamss, null);
                result = (uint)outParamss.Properties["ReturnValue"].Value;
                // Failures returned from here skip the closing log line.
                if (result != 0)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to set a value " + strValueName + " = " + objValue.ToString() + " for Key " + strKey;
                    iErrorCode = (int)result;
                    return false;
                }
                _Logger.Logger.Write("Added the value " + strValueName + " successfully.");
                toReturnValue = true;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(e.Message);
                // toReturn tells which phase threw: false means CreateKey, true means the value
                // setter.
                if (!toReturn)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to create key " + strKey;
                }
                else
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to set a value " + strValueName + " = " + objValue.ToString() + " for Key " + strKey;
                }
                iErrorCode = CommonHelper.GetErrorCode(e);
            }
            _Logger.Logger.Write(iErrorCode + " : " + strErrorMessage);
            return toReturnValue;
        }
        /// <summary>
        /// Turns hex text into bytes two digits at a time after removing spaces. For example, "0A
        /// FF" becomes "0AFF" and then bytes 0x0A and 0xFF. Non-hex characters make Convert.ToByte
        /// throw.
        /// </summary>
        private byte[] strToToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
        /// <summary>
        /// Converts the textual data to the value type the matching StdRegProv setter takes, keyed
        /// by the same type names as RegValueTypeToMethodName. An unrecognised type returns a bare
        /// object instance. Parse errors propagate to the caller.
        /// </summary>
        private object GetValueOfType(string strData, string strDataType)
        {
            _Logger.Logger.Write("In method GetValueOfType of class WmiRegistryHelper.");

            object objvalue = new object();
            switch (strDataType)
            {
                case "REG_SZ":
                    objvalue = strData;
                    _Logger.Logger.Write(string.Format("Data {0}", strData));
                    break;
                case "REG_BINARY":
                    byte[] k = strToToHexByte(strData);
                    objvalue = k; break;
                case "REG_DWORD":
                    {
                        uint dwVal = 0;
                        // Number text is handled by its shape. Text containing "0x" is read as hex
                        // after its first two characters, so "0x1F" gives 31. Text containing "."
                        // uses Float style, so "5.0" gives 5. Text not starting with '0' uses
                        // Integer style, so "100" gives 100. Text starting with '0' uses Any
                        // style, so "010" gives 10 in decimal.
                        if (strData.Contains("0x"))
                        {
                            dwVal = UInt32.Parse(strData.Substring(2), System.Globalization.NumberStyles.HexNumber);
                        }
                        else if (strData.Contains("."))
                        {
                            dwVal = uint.Parse(strData, System.Globalization.NumberStyles.Float);
                        }
                        else if (strData.IndexOf('0') != 0)
                        {
                            dwVal = UInt32.Parse(strData, System.Globalization.NumberStyles.Integer);
                        }
                        else
                        {
                            dwVal = UInt32.Parse(strData, System.Globalization.NumberStyles.Any);
                        }
                        _Logger.Logger.Write(string.Format("Data {0}", dwVal));
                        objvalue = dwVal;
                    }
                    break;
                case "REG_QWORD":
                    {
                        ulong qwVal = 0;
                        // Same branch order as REG_DWORD, producing a ulong for SetQWORDValue.
                        if (strData.Contains("0x"))
                        {
                            qwVal = UInt64.Parse(strData.Substring(2), System.Globalization.NumberStyles.HexNumber);
                        }
                        else if (strData.Contains("."))
                        {
                            qwVal = UInt64.Parse(strData, System.Globalization.NumberStyles.Float);
                        }
                        else if (strData.IndexOf('0') != 0)
                        {
                            qwVal = UInt64.Parse(strData, System.Globalization.NumberStyles.Integer);
                        }
                        else
                        {
                            qwVal = UInt32.Parse(strData, System.Globalization.NumberStyles.Any);
                        }
                        objvalue = qwVal;
                        _Logger.Logger.Write(string.Format("Data {0}", qwVal));
                    }
                    break;
                case "REG_EXPAND_SZ":
                    _Logger.Logger.Write(string.Format("Data {0}", strData));
                    objvalue = strData;
                    break;
                case "REG_MULTI_SZ":
                    // Entries are separated by spaces with empty pieces dropped, so "a  b c" gives
                    // three entries and no entry can contain a space.
                    string[] strVal = strData.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    objvalue = strVal;
                    break;
            }

            return objvalue;
        }

        /// <summary>
        /// Public entry point for creating a key and, optionally, one value from text. SplitRegKey
        /// turns the full path into a root-hive handle and a subkey. If it fails, the error code
        /// and message set here are later replaced by the inner AddKey call's out values or by the
        /// catch. GetValueOfType runs inside the try, so bad data text ends in the catch with a
        /// failed-to-set message.
        /// </summary>
        public bool AddKey(string strKeyName, string strValueName, string strData, string strDataType, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = "";
            bool toReturn = false;
            try
            {
                uint uiRootKey = 0;
                string strSubKey = "";

                if(!RegistryHelper.Instance.SplitRegKey(strKeyName, out uiRootKey, out strSubKey))
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = OptimizationManager.ModuleName + " Error invalid registry Key " + strKeyName + ". Please check the input parameters.";
                }

                // Used only to prefix the log line; for "." the prefix is empty.
                string strRemoteServer = m_strMachineName == "." ? "" : "\\\\\\\\" + m_strMachineName + "\\";
                _Logger.Logger.Write(string.Format("Adding the registry value {0} = {1} at {2}{3}", strValueName, strData, strRemoteServer, strKeyName));

                object objData = GetValueOfType(strData, strDataType);

                toReturn = AddKey(uiRootKey, strSubKey, strValueName, objData, strDataType, out iErrorCode, out strErrorMessage);
                _Logger.Logger.Write("Add Key completed with status" + toReturn.ToString());
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Error, e);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to set a value " + strValueName + " = " + strData + " for Key " + strKeyName;
                iErrorCode = CommonHelper.GetErrorCode(e);
            }
            return toReturn;
        }

        /// <summary>
        /// Resolves the full key path with SplitRegKey and delegates to the private DeleteValue,
        /// whose out values become this method's. Exceptions here are logged at Debug level.
        /// </summary>
        public bool DeleteValue(string strKeyName, string strValueName, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = "";
            bool toReturn = false;
            try
            {
                uint uiRootKey = 0;
                string strSubKey = "";

                if (!RegistryHelper.Instance.SplitRegKey(strKeyName, out uiRootKey, out strSubKey))
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = OptimizationManager.ModuleName + " Error invalid registry Key " + strKeyName + ". Please check the input parameters.";
                }

                string strRemoteServer = m_strMachineName == "." ? "" : "\\\\" + m_strMachineName + "\\";
                _Logger.Logger.Write(string.Format("Deleting the registry value {0} at {1}{2}", strValueName, strRemoteServer, strKeyName));
                toReturn = DeleteValue(uiRootKey, strSubKey, strValueName, out iErrorCode, out strErrorMessage);
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Debug, e);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to delete a value " + strValueName + " for Key " + strKeyName;
                iErrorCode = CommonHelper.GetErrorCode(e);
            }
            return toReturn;
        }

        /// <summary>
        /// Same shape as the public DeleteValue, for a whole key; the log names the remote machine
        /// after the key rather than before it.
        /// </summary>
        public bool DeleteKey(string strKeyName, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = "";
            bool toReturn = false;
            try
            {
                uint uiRootKey = 0;
                string strSubKey = "";

                if (!RegistryHelper.Instance.SplitRegKey(strKeyName, out uiRootKey, out strSubKey))
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = OptimizationManager.ModuleName + " Error invalid registry Key " + strKeyName + ". Please check the input parameters.";
                }
                string strRemoteServer = m_strMachineName == "." ? "" : " at " + m_strMachineName;
                _Logger.Logger.Write(string.Format("Deleting the registry Key {0}{1}.", strKeyName, strRemoteServer));

                toReturn = DeleteKey(uiRootKey, strSubKey, out iErrorCode, out strErrorMessage);
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Debug, e);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to delete a Key " + strKeyName;
                iErrorCode = CommonHelper.GetErrorCode(e);
            }
            return toReturn;
        }
        /// <summary>
        /// Dispatches one registry action described by dtInParams. methodName must match a
        /// MethodName member exactly, because Enum.Parse here is case-sensitive. Its exceptions,
        /// like those from missing required keys, are not caught in this method.
        /// </summary>
        public bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage)
        {
            bool status = false, statusHkuOpertion = false;
            MethodName methode = (MethodName)Enum.Parse(typeof(MethodName), dtInParams[RegistryParams.methodName.ToString()]);
            bool bSkipHkuKey;
            // skipForHku is optional: if it is absent or is not "true" or "false", bSkipHkuKey
            // stays false and default-user mirroring still applies.
            bool.TryParse(dtInParams.TryGetValue(RegistryParams.skipForHku.ToString(), out string strSkipHku) ? strSkipHku : null, out bSkipHkuKey);


            switch (methode)
            {
                case MethodName.Load:
                    {
                        string strKeyName = dtInParams[RegistryParams.keyName.ToString()];
                        string strFileName = dtInParams[RegistryParams.fileName.ToString()];
                        // Hive loading and unloading go to RegistryHelper with the stored machine
                        // name rather than through StdRegProv.
                        status = RegistryHelper.Instance.Load(m_strMachineName, OptimizationManager.ModuleName, strKeyName, strFileName, out iErrorCode, out strErrorMessage);
                        break;
                    }
                case MethodName.CreateKey:
                    {
                        string strKeyName = dtInParams[RegistryParams.keyName.ToString()];
                        string strValueName = dtInParams[RegistryParams.valueName.ToString()];
                        string strDataType = dtInParams[RegistryParams.datatype.ToString()];
                        string strData = dtInParams[RegistryParams.data.ToString()];
                        status = AddKey(strKeyName, strValueName, strData, strDataType, out iErrorCode, out strErrorMessage);

                        // For an HKCU key with the SyncToDefaultUser option on and skipForHku not
                        // true, the same change is repeated on the path from
                        // UpdateKeyNameToDefaultUserPath. status becomes true if either call
                        // succeeded, iErrorCode holds the second call's code, and the two messages
                        // are joined.
                        if(CommonHelper.IsHkcuScope(strKeyName) && ViewModel.AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser && !bSkipHkuKey)
                        {
                            string newKeyName = CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName);
                            statusHkuOpertion = AddKey(newKeyName, strValueName, strData, strDataType, out iErrorCode, out string strHkuErrorMessage);
                            strErrorMessage = $"{strErrorMessage} \r\n HKU error: {strHkuErrorMessage}";
                            status |= statusHkuOpertion;
                        }
                        break;
                    }
                case MethodName.DeleteValue:
                    {
                        string strKeyName = dtInParams[RegistryParams.keyName.ToString()];
                        string strValueName = dtInParams[RegistryParams.valueName.ToString()];
                        status = DeleteValue(strKeyName, strValueName, out iErrorCode, out strErrorMessage);

                        // Same default-user mirroring as in CreateKey, here for deleting the
                        // value.
                        if (CommonHelper.IsHkcuScope(strKeyName) && ViewModel.AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser && !bSkipHkuKey)
                        {
                            string newKeyName = CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName);
                            statusHkuOpertion = DeleteValue(newKeyName, strValueName, out iErrorCode, out string strHkuErrorMessage);
                            strErrorMessage = $"{strErrorMessage} \r\n HKU error: {strHkuErrorMessage}";
                            status |= statusHkuOpertion;
                        }
                        break;
                    }
                case MethodName.DeleteKey:
                    {
                        string strKeyName = dtInParams[RegistryParams.keyName.ToString()];
                        status = DeleteKey(strKeyName, out iErrorCode, out strErrorMessage);
                        // Same mirroring again, for deleting the key.
                        if (CommonHelper.IsHkcuScope(strKeyName) && ViewModel.AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser && !bSkipHkuKey)
                        {
                            string newKeyName = CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName);
                            statusHkuOpertion = DeleteKey(newKeyName, out iErrorCode, out string strHkuErrorMessage);
                            strErrorMessage = $"{strErrorMessage} \r\n HKU error: {strHkuErrorMessage}";
                            status |= statusHkuOpertion; 
                        }
                        break;
                    }
                case MethodName.Unload:
                    {
                        string strKeyName = dtInParams[RegistryParams.keyName.ToString()];
                        status = RegistryHelper.Instance.Unload(m_strMachineName, OptimizationManager.ModuleName, strKeyName, out iErrorCode, out strErrorMessage);
                        break;
                    }

                // Any other MethodName member returns false with the generic error code.
                default:
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = "The registry Method: " + dtInParams[RegistryParams.methodName.ToString()] + " has not implemented.";
                    break;
            }
            return status;
        }
    }
}
