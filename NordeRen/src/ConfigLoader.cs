/*
 * Downloads a queue of named config files from the server one at a time and stores each through
 * VConfigs. LoadFiles starts a chain in which each request's callback runs a coroutine that saves
 * the returned bytes and then requests the next queued name. The loadingInProgress flag keeps a
 * second LoadFiles call from starting a parallel chain. When the queue runs dry, the flag is
 * cleared, locale data is reloaded from the stored files and onConfigFilesLoaded fires.
 * IsConfigValid separately checks a stored file against an expected MD5 digest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace NordeRen
{
    public class ConfigLoader : MonoBehaviour
    {
        public delegate void ConfigFilesLoaded();
        public event ConfigFilesLoaded onConfigFilesLoaded;

        /// <summary>
        /// Names waiting to be requested; each name leaves the queue when its request is sent, not
        /// when the response arrives.
        /// </summary>
        Queue<string> _configsToLoad;
        /// <summary>
        /// Set by LoadFiles and cleared when the queue finishes or a request fails; while it is
        /// set, LoadFiles does nothing.
        /// </summary>
        bool loadingInProgress;

        public bool Empty
        {
            get
            {
                return _configsToLoad.Count == 0;
            }
        }

        public ConfigLoader()
        {
            _configsToLoad = new Queue<string>();
        }

        public void AddToLoad(string name)
        {
            // Duplicates are rejected only against names still pending, so a name already dequeued
            // can be queued again.
            if (!_configsToLoad.Contains(name))
            {
                _configsToLoad.Enqueue(name);
            }
        }

        public void LoadFiles()
        {
            if(!loadingInProgress)
            {
                loadingInProgress = true;
                // Only the first file is requested here; each later request is issued from
                // ProcessConfigResponse after the previous response is handled.
                LoadNextConfigFile();
            }
        }

        public bool IsConfigValid(string name, byte[] md5hash)
        {
            byte[] byteArray = AMonoSingleton<VConfigs>.Instance.LoadConfigFile(name);
            if (byteArray == null)
            {
                return false;
            }

            MD5 md5 = MD5.Create();

            // Hashes the whole stored file and compares it byte by byte with the given digest; a
            // missing file or a digest of a different length counts as invalid.
            byte[] newHash = md5.ComputeHash(byteArray);
            if (newHash.Length != md5hash.Length)
            {
                return false;
            }

            for (int i = 0; i < newHash.Length; ++i)
            {
                if (newHash[i] != md5hash[i]) 
                {
                    return false;
                }
            }
            return true;
        }

        void LoadNextConfigFile()
        {
            if (_configsToLoad.Count > 0)
            {
                string nextConfigToLoad = _configsToLoad.Dequeue();

                AMonoSingleton<VServer>.Instance.OPS.GetConfigFile(nextConfigToLoad, OnConfiFileResponse);
                GameLogger.Log("GET CONFIG FILE! " + nextConfigToLoad, GameLogger.LogLevel.WARNING);
            }
        }

        void OnConfiFileResponse(OperationResponse response, bool error)
        {
            if (error)
            {
                // On error the chain stops and loadingInProgress is cleared, so a later LoadFiles
                // call can start loading the remaining files.
                GameLogger.Log("Config file request failed!", GameLogger.LogLevel.WARNING);
                loadingInProgress = false;
                return;
            }

            StartCoroutine(ProcessConfigResponse(response));
        }

        IEnumerator ProcessConfigResponse(OperationResponse response)
        {
            // Waits one frame before reading the response and another after saving, spreading the
            // work over frames.
            yield return null;

            const byte NAM_CODE = (byte)TypeDefs.Codes.ResponseParameterCode.ConfigName;
            // A response lacking a name or data saves nothing but still lets the chain move on to
            // the next queued file.
            if (response.Parameters.ContainsKey(NAM_CODE)) 
            {
                string configName = response.Parameters[NAM_CODE].ToString();
                GameLogger.Log("OnConfiFileResponse! " + configName, GameLogger.LogLevel.WARNING);
                if (!string.IsNullOrEmpty(configName))
                {
                    const byte DAT_CODE = (byte)TypeDefs.Codes.ResponseParameterCode.ConfigObject;
                    if (response.Parameters.ContainsKey(DAT_CODE))
                    {
                        byte[] decryptedFileData = (byte[])response.Parameters[DAT_CODE];
                        //store decryptedFileData
                        AMonoSingleton<VConfigs>.Instance.SaveConfigFile(configName, decryptedFileData);
                    }
                    else
                    {
                        GameLogger.Log("There is no config object in response!!!", GameLogger.LogLevel.VERBOSE);
                    }
                }
            }
            yield return null;

            // Names added by AddToLoad while the chain is running are picked up here as well.
            if (_configsToLoad.Count > 0)
            {
                LoadNextConfigFile();
            }
            else
            {
                loadingInProgress = false;
                GameLogger.Log("ALL CONFIG FILES ARE LOADED!", GameLogger.LogLevel.WARNING);

                // The locale reload runs before the event, so listeners can use text from a locale
                // file stored in this batch.
                AMonoSingleton<VLocale>.Instance.LoadLocaleData();

                if (onConfigFilesLoaded != null)
                {
                    onConfigFilesLoaded.Invoke();
                }
            }
        }
    }
}
