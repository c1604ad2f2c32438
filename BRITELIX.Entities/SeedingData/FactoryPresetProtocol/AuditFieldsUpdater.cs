/*
 * Stamps audit values onto arbitrary objects by reflection. For each object, the public properties
 * named created_at and last_modified_at get the given time, and created_by and last_modified_by
 * get the given user. Each property is set only when it exists with exactly that type. Objects
 * lacking these properties are left as they are.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol
{
	public static class AuditFieldsUpdater
	{
		public static void UpdateAuditFieldsForCollection<T>(List<T> collection, DateTime when, string by)
		{
			foreach (T obj in collection)
				UpdateAuditFieldsForObject(obj, when, by);
		}

		public static void UpdateAuditFieldsForObject(object obj, DateTime when, string by)
		{
			// Null items, including nulls inside a collection, are skipped instead of failing in
			// GetType.
			if (obj == null)
				return;

			Type type = obj.GetType();

			PropertyInfo? createdAt = type.GetProperty("created_at");
			if (createdAt != null && createdAt.PropertyType == typeof(DateTime))
				createdAt.SetValue(obj, when);

			PropertyInfo? lastModifiedAt = type.GetProperty("last_modified_at");
			if (lastModifiedAt != null && lastModifiedAt.PropertyType == typeof(DateTime))
				lastModifiedAt.SetValue(obj, when);

			PropertyInfo? createdBy = type.GetProperty("created_by");
			if (createdBy != null && createdBy.PropertyType == typeof(string))
				createdBy.SetValue(obj, by);

			PropertyInfo? lastModifiedBy = type.GetProperty("last_modified_by");
			if (lastModifiedBy != null && lastModifiedBy.PropertyType == typeof(string))
				lastModifiedBy.SetValue(obj, by);
		}
	}
}
