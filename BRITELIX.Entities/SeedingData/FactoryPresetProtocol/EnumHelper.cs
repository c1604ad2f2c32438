using System;
using System.Reflection;
using System.Runtime.Serialization;
using NpgsqlTypes;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol
{
	public static class EnumHelper
	{
		public static T ParseEnum<T>(string value) where T : struct, Enum
		{
			// Direct parsing runs first, so a member name wins over attribute values. A numeric
			// string is also accepted by Enum.TryParse, even when no member has that value.
			if (string.IsNullOrEmpty(value))
				throw new ArgumentException($"Enum value cannot be null or empty for type {typeof(T).Name}", nameof(value));

			// Try direct parsing
			if (Enum.TryParse(value, true, out T result))
				return result;

			// Try parsing with EnumMember/PgName attributes
			if (TryParseByAttributes(value, out result))
				return result;

			// Try transformed value
			string transformed = TransformEnumValue(value);
			if (Enum.TryParse(transformed, true, out result))
				return result;

			throw new ArgumentException($"Unable to parse '{value}' (also tried '{transformed}') as enum type {typeof(T).Name}. " +
				$"Valid values are: {string.Join(", ", Enum.GetNames<T>())}", nameof(value));
		}

		/// <summary>
		/// Unlike ParseEnum, null or empty input yields null, but any other unparsable text still
		/// throws.
		/// </summary>
		public static T? ParseEnumNullable<T>(string value) where T : struct, Enum
		{
			if (string.IsNullOrEmpty(value))
				return null;

			// Try direct parsing
			if (Enum.TryParse(value, true, out T result))
				return result;

			// Try parsing with EnumMember/PgName attributes
			if (TryParseByAttributes(value, out result))
				return result;

			// Try transformed value
			string transformed = TransformEnumValue(value);
			if (Enum.TryParse(transformed, true, out result))
				return result;

			throw new ArgumentException($"Unable to parse '{value}' (also tried '{transformed}') as enum type {typeof(T).Name}. " +
				$"Valid values are: {string.Join(", ", Enum.GetNames<T>())}", nameof(value));
		}

		/// <summary>
		/// Attempts to parse a value by checking EnumMember and PgName attributes
		/// </summary>
		private static bool TryParseByAttributes<T>(string value, out T result) where T : struct, Enum
		{
			result = default;
			// The public static fields of an enum type are exactly its declared members.
			var values = typeof(T).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

			foreach (var field in values)
			{
				// Check EnumMember attribute
				var enumMemberAttr = field.GetCustomAttribute<EnumMemberAttribute>();
				// EnumMember is checked before PgName for each member, and the first member in
				// declaration order with a match wins.
				if (enumMemberAttr?.Value != null && 
					string.Equals(enumMemberAttr.Value, value, StringComparison.OrdinalIgnoreCase))
				{
					result = (T)field.GetValue(null)!;
					return true;
				}

				// Check PgName attribute
				var pgNameAttr = field.GetCustomAttribute<PgNameAttribute>();
				if (pgNameAttr?.PgName != null && 
					string.Equals(pgNameAttr.PgName, value, StringComparison.OrdinalIgnoreCase))
				{
					result = (T)field.GetValue(null)!;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Transforms PostgreSQL enum values to C# enum names
		/// </summary>
		private static string TransformEnumValue(string value)
		{
			// Keys are compared in lowercase, so "LIST_COLLAPSE" maps as well. Unlisted input
			// comes back unchanged, so the retry that follows repeats the direct parse.
			return value.ToLowerInvariant() switch
			{
				// Handle specific transformations
				"dataonly" => "DATAONLY",
				"list_collapse" => "LISTCOLLAPSE",
				"mg/ml" => "MILLIGRAMS_PER_MILLILITER", // This handles the ConcentrationUnit case
            
				// Handle FileParameters transformations if needed
				"device_id" => "DeviceId",
				"run_date" => "RunDate", 
				"protocol_name" => "ProtocolName",
            
				// Default: return original value for direct parsing
				_ => value
			};
		}
	}
}
