using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ProjectHoursApp.Model;
using Xamarin.Essentials;

namespace ProjectHours.Security
{
    /// <summary>
    /// Static wrappers over Xamarin.Essentials SecureStorage; each item lives under its own fixed
    /// key string.
    /// </summary>
    public class SecureStorageAccountStore
    {
		//METHODS THAT STORES USER NAME AND PASSWORD

		//Save
        public static async Task SaveAccountAsync(AccountInfo account)
		{
			try
			{
				string serializedAcc = JsonConvert.SerializeObject(account);
				// Failures are only logged, so a device without secure storage loses the account
				// silently.
				await SecureStorage.SetAsync("Account", serializedAcc);
			}
			catch (Exception ex)
			{
				//Possible that device doesn't support secure storage on device.
				Debug.Write(ex);
			}
		}

		//Remove
		public static bool RemoveAccount()
		{
			return SecureStorage.Remove("Account");
		}
		public static bool RemoveRefreshTokenInfo()
		{
			return SecureStorage.Remove("RefreshTokenInfo");
		}
		public static bool RemoveAccessTokenInfo()
		{
			return SecureStorage.Remove("AccessTokenInfo");
		}

		//Fetch
		public static async Task<AccountInfo> GetAccountAsync()
		{
			string serializedAcc = null;

			//check if we are alrady signed in
			try
			{
				serializedAcc = await SecureStorage.GetAsync("Account");
			}
			catch (Exception ex)
			{
				//Possible that device doesn't support secure storage on device.
				Debug.Write(ex);
			}
			// Null means no stored account or a failed read; callers cannot tell these apart.
			if (!string.IsNullOrEmpty(serializedAcc))
				return JsonConvert.DeserializeObject<AccountInfo>(serializedAcc);

			return null;
		}





		//METHODS THAT STORE TOKENS FROM SERVER
		
		//fetch
		public static async Task<TokenInfo> GetAccessTokenInfoAsync()
		{
			string serializedInfo = null;

			//check if we are alrady signed in
			try
			{
				serializedInfo = await SecureStorage.GetAsync("AccessTokenInfo");
			}
			catch (Exception ex)
			{
				//Possible that device doesn't support secure storage on device.
				Debug.Write(ex);
			}
			if (!string.IsNullOrEmpty(serializedInfo))
				return JsonConvert.DeserializeObject<TokenInfo>(serializedInfo);

			return null;
		}
		public static async Task<TokenInfo> GetRefreshTokenInfoAsync()
		{
			string serializedInfo = null;

			//check if we are alrady signed in
			try
			{
				serializedInfo = await SecureStorage.GetAsync("RefreshTokenInfo");
			}
			catch (Exception ex)
			{
				//Possible that device doesn't support secure storage on device.
				Debug.Write(ex);
			}
			if (!string.IsNullOrEmpty(serializedInfo))
				return JsonConvert.DeserializeObject<TokenInfo>(serializedInfo);

			return null;
		}

		//save
		public static async Task SaveRefreshTokensAsync(TokenInfo tokenInfo)
		{
			try
			{
				string serializedInfo = JsonConvert.SerializeObject(tokenInfo);
				await SecureStorage.SetAsync("RefreshTokenInfo", serializedInfo);
			}
			catch (Exception ex)
			{
				//Possible that device doesn't support secure storage on device.
				Debug.Write(ex);
			}
		}

		public static async Task SaveAccessTokensAsync(TokenInfo tokenInfo)
		{
			try
			{
				string serializedInfo = JsonConvert.SerializeObject(tokenInfo);
				await SecureStorage.SetAsync("AccessTokenInfo", serializedInfo);
			}
			catch (Exception ex)
			{
				//Possible that device doesn't support secure storage on device.
				Debug.Write(ex);
			}
		}

		public static async Task<DateTime> GetRefreshTokensCreateDateTime()
		{
			// Unlike the other reads this has no try/catch, so a storage failure reaches the
			// caller.
			var date = await SecureStorage.GetAsync("RefreshTokenCreateDateTime");
			if(date == null)
            {
				// DateTime.MinValue stands for "no date" when the key is missing or unparsable.
				return DateTime.MinValue;
            }
			// Parsing uses the same fixed en-US culture as the save, so the round trip does not
			// depend on device culture.
			CultureInfo culture = new CultureInfo("en-US");
			bool success = DateTime.TryParse(date, culture, DateTimeStyles.None, out DateTime dateParsed);
			if(success == true)
            {
				return dateParsed;
            }
			return DateTime.MinValue;
		}

         public static async Task SaveRefreshTokensCreateDateTime(DateTime createDateTime)
        {
			// Written with the en-US format that GetRefreshTokensCreateDateTime parses.
			await SecureStorage.SetAsync("RefreshTokenCreateDateTime", createDateTime.ToString(new CultureInfo("en-US")));
        }

		public static async Task<string> GetTwoFactorToken()
		{
			string token = null;

			//check if we are alrady signed in
			try
			{
				token = await SecureStorage.GetAsync("TwoFactorToken");
			}
			catch (Exception ex)
			{
				//Possible that device doesn't support secure storage on device.
				Debug.Write(ex);
			}
			// Null when nothing is stored or the read failed.
			return token;
		}

		public static async Task SaveTwoFactorToken(string token)
		{
			// Not wrapped in try/catch, so storage errors propagate.
			await SecureStorage.SetAsync("TwoFactorToken", token);
		}

		public static bool RemoveTwoFactorToken()
        {
			return SecureStorage.Remove("TwoFactorToken");
        }
	}




}
