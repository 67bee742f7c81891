using DataGenerator.Resources.Languages;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using static SharedComponents.Common.Logging.HardwareAndAppInfo;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Reflection;
using System.Text;
using System.Management;
using System.Linq;

namespace SharedComponents.Common.Logic
{
	public static class LicenceActivator
	{
		private const string WIN_REG_KEY_ACTIVATION_RESULT_KEY = @"SOFTWARE\ActivationResultKey_054";
		private const string WIN_REG_KEY_ACTIVATION_RESULT_LICENCE_KEY = @"LicenceKey";
		private const string WIN_REG_KEY_ACTIVATION_RESULT_ENCRYPTED_KEY = @"ActivationKey";

		public static bool _isClientKeyLogged = false;
		private static bool _isActivating = false;
		private static HttpClient _httpClient;

		static LicenceActivator()
		{
			_httpClient = new HttpClient();
			Activation = new ActivationResultEntity();
			_httpClient.Timeout = new TimeSpan(0, 1, 0);
		}

		private static bool IsDebug
		{
			get
			{
#if DEBUG
				return true;
#else
				return false;
#endif
			}
		}

		private static ActivationResultEntity Activation { get; set; }

		public static LicenceVersion LicenceVersion => Activation.LicenceVersion;

		public static string LicenceKey => Activation.LicenceKeyAsString;

		public static void ReloadLicenceVersion(AppType appType)
		{
			Activation = new ActivationResultEntity(LicenceVersion.Donor);

			try
			{
				ActivationResultEntity activationResult = GetActivationResultFromRegistry();
				if (activationResult?.IsValid == true)
				{
					if (activationResult.LicenceVersion == LicenceVersion.Donor)
					{
						Activation = activationResult;
						return;
					}
					else
					{
						//New we need to compare key from registry to current key. If it's different we're showing information about this
						if (CompareKeyFromRegistry(activationResult))
						{
							Activation = activationResult;
							return;
						}
						else
						{
							Telemetry.Info(@"Not matching registry activation key", TelemetryGroupExt.Activation);
						}
					}
				}
				else
				{
					Telemetry.Info(@"Problem when retrieving activation data from registry", TelemetryGroupExt.Activation);
				}
			}
			catch (Exception exc)
			{
				Telemetry.Exception(exc, TelemetryGroupExt.Activation);
			}

			//If everything other fails we will set license to standard
			Activation = new ActivationResultEntity();
		}

		public static string GetLinkToDownloadPage()
		{
			return "http://vendor.example/Tools/Download";
		}

		public static string GetLinkToDonatePage()
		{
			return "http://vendor.example/Account/Donate";
		}

		public static string GetLinkToGetPremiumPage()
		{
			return "http://vendor.example/Account/BuyLicences";
		}

		public static string GetLinkToRegisterUserPage()
		{
			return "http://vendor.example/Account/Register";
		}

		public static void OpenRegisterPage()
		{
			Telemetry.Info("AddsRegister", TelemetryGroupExt.Activation);
			OpenPage(GetLinkToRegisterUserPage());
		}

		public static void OpenDonatePage(string clickInfoTelemetry)
		{
			Telemetry.Info(clickInfoTelemetry, TelemetryGroupExt.Activation);
			OpenPage(GetLinkToDonatePage());
		}

		public static void OpenGetPremiumPage()
		{
			Telemetry.Info("AddsGetPremiumDG", TelemetryGroupExt.Activation);
			OpenPage(GetLinkToGetPremiumPage());
		}

		public static async Task<ActivationResultEntity> ActivateProductAsync(string licenceKey, AppType appType)
		{
			if (_isActivating == true)
			{
				return null;
			}

			_isActivating = true;

			ActivationResultEntity activationResult = new ActivationResultEntity();
			TelemetryData data = new TelemetryData(true);

			try
			{
				activationResult = GetActivationResult(await GetActivationResponse(GetActivationParameters(licenceKey, appType)));

				LogActivationTelemetry(data, activationResult, appType);

				if (activationResult.IsValid == false)
				{
					activationResult.LicenceVersion = LicenceVersion.Standard;
				}

				SaveNewActivationData(activationResult);
			}
			catch (Exception exc)
			{
				Telemetry.Exception(exc, TelemetryGroupExt.Activation, data);
				activationResult = new ActivationResultEntity();
				activationResult.IsValid = false;
				activationResult.Message = Languages.ErrorDuringLicenceActivation;

				SaveNewActivationData(activationResult);
			}
			finally
			{
				_isActivating = false;
			}

			Activation = activationResult;

			return activationResult;
		}

		public static string CalculateClientKey()
		{
            string suffix;
			string client;
			string isVM = HardwareAndAppInfo.PcInfo.IsVirtualMachine ? "1" : "0";
            if (HardwareAndAppInfo.PcInfo.IsVirtualMachine)
			{
				//We will use windows account info and machine name for new VM so it means we're generating client key from VM + Windows
				suffix = new Random().Next(40, 50).ToString();
				client = HardwareAndAppInfo.PcInfo.MachineName + HardwareAndAppInfo.PcInfo.LoggedUser + HardwareAndAppInfo.PcInfo.Windows + HardwareAndAppInfo.PcInfo.WindowsHash;
				client = CryptoHelper.EncryptAsString(client);
            }
            else if (!string.IsNullOrEmpty(HardwareAndAppInfo.PcInfo.BoardSerialNumber))
			{
				suffix = new Random().Next(10, 20).ToString();
				client = CryptoHelper.EncryptAsString(HardwareAndAppInfo.PcInfo.BoardSerialNumber);
            }
			else if (!string.IsNullOrEmpty(HardwareAndAppInfo.PcInfo.WindowsHash))
			{
				suffix = new Random().Next(20, 30).ToString();
				client = HardwareAndAppInfo.PcInfo.WindowsHash;
            }
			else if (!string.IsNullOrEmpty(HardwareAndAppInfo.PcInfo.MachineName) && !string.IsNullOrEmpty(HardwareAndAppInfo.PcInfo.CpuMaxClock))
			{
				suffix = new Random().Next(30, 40).ToString();
				client = HardwareAndAppInfo.PcInfo.MachineName + HardwareAndAppInfo.PcInfo.CpuMaxClock;
				client = CryptoHelper.EncryptAsString(client);
			}
			else
			{
				throw new NotSupportedException(Languages.ErrorCalculatingLicenceClientKey);
			}

            return $"{suffix:00}{isVM}{client}";
		}

		public static void LogClientKey(AppType appType, LicenceVersion licence)
		{
			if (_isClientKeyLogged == true || Telemetry.Type == Telemetry.TelemetryType.None)
			{
				return;
			}

			_isClientKeyLogged = true;

			Task.Run( () =>
			{
				try
				{
					//Send request
					var logData = new ClientLogKeyEntity()
					{
						ClientKey = CalculateClientKey(),
						AppType = appType,
						Licence = licence,
						AppVersion = HardwareAndAppInfo.AppVersion
					};

					string dataAsJson = JsonConvert.SerializeObject(logData);
					dataAsJson = CryptoHelper.EncryptAsString(dataAsJson);

					string logDataAsJson = JsonConvert.SerializeObject(dataAsJson);

					var content = new StringContent(logDataAsJson, Encoding.UTF8, "application/json");

					var url = GetClientKeyLogApiAddress();
					var response = _httpClient.PostAsync(url, content).Result;
				}
				catch (Exception exc)
				{
					Telemetry.Exception(exc, TelemetryGroup.Other);
				}
			});
		}

		public static async Task<bool> CheckNewVersionAsync(AppType appType, Type assemblyWithVersionNumber)
		{
			bool isNewerAvailable = false;

			try
			{
				var version = Assembly.GetAssembly(assemblyWithVersionNumber).GetName().Version.ToString();
				var checkVersion = new CheckVersionEntity(appType, version);

				var checkVersionParameters = JsonConvert.SerializeObject(checkVersion);
				var logData = JsonConvert.SerializeObject(checkVersionParameters);

				var content = new StringContent(logData, Encoding.UTF8, "application/json");

				var url = GetCheckNewVersionApiAddress();

				HttpResponseMessage result = await _httpClient.PostAsync(url, content);

				string resultContent = await result.Content.ReadAsStringAsync();

				isNewerAvailable = resultContent?.ToLower() == "true";
			}
			catch (Exception exc)
			{
				Telemetry.Exception(exc, TelemetryGroup.Other);
			}

			return isNewerAvailable;
		}

		public static ActivationResultEntity GetActivationResult(string response)
		{
			ActivationResultEntity activationResult = new ActivationResultEntity();

			if (string.IsNullOrEmpty(response))
			{
				activationResult.IsValid = false;
				activationResult.Message = Languages.ErrorMissingLicenceActivationResponse;

				return activationResult;
			}

			activationResult = JsonConvert.DeserializeObject<ActivationResultEntity>(CryptoHelper.DecryptFromString(response));

			if (activationResult == null)
			{
				activationResult = new ActivationResultEntity();
				activationResult.IsValid = false;
				activationResult.Message = Languages.ErrorDeserializingLicenceData;
			}
			else
			{
				activationResult.ActivationResultKey = response;
			}

			return activationResult;
		}

		#region Private members

		private static RegistryKey GetLicenceRegister()
		{
			return Registry.CurrentUser.CreateSubKey(WIN_REG_KEY_ACTIVATION_RESULT_KEY);
		}

		/// <summary>
		/// We will compare client key and licence key. If we got the previous one it will return true
		/// </summary>
		private static bool CompareKeyFromRegistry(ActivationResultEntity activationResult)
		{
			RegistryKey registry = Registry.CurrentUser.OpenSubKey(WIN_REG_KEY_ACTIVATION_RESULT_KEY);
			if (registry == null)
			{
				return false;
			}

			string licenceKeyFromRegister = registry.GetValue(WIN_REG_KEY_ACTIVATION_RESULT_LICENCE_KEY)?.ToString();
			//Compare without the random suffix
			string clientKeyCurrent = CalculateClientKey()?.Substring(2);
			string clientKeyActivation = activationResult.ClientKey?.Substring(2);

			if (clientKeyCurrent != clientKeyActivation)
			{
				return false;
			}

			if (licenceKeyFromRegister?.ToUpper() != activationResult.LicenceKey.ToString().ToUpper())
			{
				return false;
			}

			return true;
		}

		private static ActivationResultEntity GetActivationResultFromRegistry()
		{
			ActivationResultEntity entity = new ActivationResultEntity();

			string encryptedKey = GetLicenceRegister()?.GetValue(WIN_REG_KEY_ACTIVATION_RESULT_ENCRYPTED_KEY)?.ToString();
			if (string.IsNullOrEmpty(encryptedKey) == false && encryptedKey != Guid.Empty.ToString())
			{
				if (string.IsNullOrEmpty(encryptedKey) == false)
				{
					entity = GetActivationResult(encryptedKey);
				}
			}
			else
			{
				entity.IsValid = true;
				entity.LicenceVersion = LicenceVersion.Standard;
			}

			if (entity == null)
			{
				entity = new ActivationResultEntity();
				entity.LicenceVersion = LicenceVersion.Standard;
			}

			return entity;
		}

		private static void SaveNewActivationData(ActivationResultEntity activationResult)
		{
			RegistryKey registry = GetLicenceRegister();
			registry.SetValue(WIN_REG_KEY_ACTIVATION_RESULT_ENCRYPTED_KEY, activationResult?.ActivationResultKey ?? string.Empty);
			registry.SetValue(WIN_REG_KEY_ACTIVATION_RESULT_LICENCE_KEY, activationResult.LicenceKeyAsString);
			registry.Close();
		}

		private static void LogActivationTelemetry(TelemetryData data, ActivationResultEntity activationResult, AppType appType)
		{
			data.Add("App", appType);
			data.Add("Valid", activationResult.IsValid);
			data.Add("Message", activationResult.Message);
			data.Add("Type", activationResult.LicenceVersion);
			Telemetry.Info(@"Activation", TelemetryGroupExt.Activation, data);
		}

		private static string GetActivationParameters(string licence, AppType appType)
		{
			if (Guid.TryParse(licence, out Guid licenceKey) == false)
			{
				return null;
			}

			var activationEntity = new ActivationEntity
			{
				LicenceKey = licenceKey,
				ActivationDate = DateTime.Now,
				ClientKey = CalculateClientKey(),
				PcInfo = HardwareAndAppInfo.PcInfoJson,
				MachineName = HardwareAndAppInfo.PcInfo.MachineName,
				LoggedUser = HardwareAndAppInfo.PcInfo.LoggedUser,
				AppType = appType,
				AppVersion = HardwareAndAppInfo.AppVersion
			};

			var activationParameters = JsonConvert.SerializeObject(activationEntity);
			activationParameters = CryptoHelper.EncryptAsString(activationParameters);

			return activationParameters;
		}

		private static string GetActivationApiAddress()
		{
			return "http://vendor.example/Tools/Api/Activation";
		}

		private static string GetCheckNewVersionApiAddress()
		{
			return "http://vendor.example/Tools/Api/CheckVersion";
		}

		private static string GetClientKeyLogApiAddress()
		{
			return "http://vendor.example/Tools/Api/ClientKeyLog";
		}

		private static void OpenPage(string url)
		{
			try
			{
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			}
			catch (Exception exc)
			{
				Telemetry.Exception(exc, TelemetryGroupExt.Activation);
				throw;
			}
		}

		private static async Task<string> GetActivationResponse(string data)
		{
			HttpContent content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

			string url = GetActivationApiAddress();
			HttpResponseMessage result = await _httpClient.PostAsync(url, content);

			string resultContent = await result.Content.ReadAsStringAsync();

			return resultContent;
		}

		#endregion
	}
}
