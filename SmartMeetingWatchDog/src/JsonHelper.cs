/*
 * Wraps Newtonsoft.Json so that dates are written and read in one fixed ISO form with milliseconds
 * and a literal Z. Each method builds its own converter and settings per call, so no state is
 * shared between calls. The reading methods that take prop2Ignore attach a PropsContractResolver.
 * It filters the property list of every type the serializer resolves, so the listed names are
 * dropped from each object in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace SmartMeetingWatchDog
{
	/// <summary>
	/// JSON序列化辅助类
	/// </summary>
	public class JsonHelper
	{
		/// <summary>
		/// Filters by JSON property name with case-sensitive matching: with props {"id"} and retain
		/// false, a type with id and name keeps only name; with retain true it keeps only id.
		/// </summary>
		public class PropsContractResolver : DefaultContractResolver
		{
			private string[] props;
			private bool retain;
			/// <summary>
			/// 构造函数
			/// </summary>
			/// <param name="props">传入的属性数组</param>
			/// <param name="retain">true:表示props是须保留的字段;false:表示props是须排除的字段</param>
			public PropsContractResolver(string[] props, bool retain = false)
			{
				this.props = props;
				this.retain = retain;
			}
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				// props must not be null, because Contains is called on it for each property.
				return base.CreateProperties(type, memberSerialization).Where(p => retain == false ? !props.Contains(p.PropertyName) : props.Contains(p.PropertyName)).ToList();
			}
		}

		#region public static string ToJson(object obj)
		/// <summary>
		/// 将对象序列化为JSON格式
		/// </summary>
		/// <param name="obj">对象</param>
		/// <returns>json字符串</returns>
		public static string ToJson(object obj)
		{
			// 序列化日期格式
			IsoDateTimeConverter dtConverter = new IsoDateTimeConverter();
			// Dates are written in the ISO form with milliseconds and Z that the reading helpers
			// below expect.
			dtConverter.DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'";
			// Apart from the date converter, default settings are used, so a null obj gives the
			// text null.
			return JsonConvert.SerializeObject(obj, dtConverter);
		}
		#endregion

		#region public static T FromJson<T>(string json, string[] prop2Ignore = null)
		/// <summary>
		/// 序列化JSON字符串为类型为T的对象
		/// </summary>
		/// <typeparam name="T">转换类型</typeparam>
		/// <param name="json">json字符串</param>
		/// <param name="prop2Ignore">序列化时所忽略的字段名字符串数组</param>
		/// <returns></returns>
		public static T FromJson<T>(string json, string[] prop2Ignore = null)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			// Without an ignore list the default resolver is left in place and every property is
			// read.
			if (prop2Ignore != null)
			{
				settings.ContractResolver = new PropsContractResolver(prop2Ignore, false);
			}
			// 序列化日期格式
			IsoDateTimeConverter dtConverter = new IsoDateTimeConverter() { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'" };
			settings.Converters.Add(dtConverter);
			// 反序列化结果
			return JsonConvert.DeserializeObject<T>(json, settings);
		}
		#endregion

		#region public static Dictionary<string, string> Json2StringDictionary(string json)
		/// <summary>
		/// 序列化JSON字符串为KeyValuePair&lt;string, string>类型
		/// </summary>
		/// <param name="json">json字符串, 要求该字符串格式必须是一个标准的键值对</param>
		/// <returns>Dictionary&lt;string,string></returns>
		public static Dictionary<string, string> Json2StringDictionary(string json)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			// 序列化日期格式
			IsoDateTimeConverter dtConverter = new IsoDateTimeConverter() { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'" };
			settings.Converters.Add(dtConverter);
			// 反序列化结果
			return JsonConvert.DeserializeObject<Dictionary<string,string>>(json, settings);
		}
		#endregion

		#region public static Dictionary<string, object> Json2ObjectDictionary(string json)
		/// <summary>
		/// 序列化JSON字符串为KeyValuePair&lt;string, object>类型
		/// </summary>
		/// <param name="json">json字符串, 要求该字符串格式必须是一个标准的键值对</param>
		/// <returns>Dictionary&lt;string,object></returns>
		public static Dictionary<string, object> Json2ObjectDictionary(string json)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			// 序列化日期格式
			IsoDateTimeConverter dtConverter = new IsoDateTimeConverter() { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'" };
			settings.Converters.Add(dtConverter);
			// 反序列化结果
			return JsonConvert.DeserializeObject<Dictionary<string,object>>(json, settings);
		}
		#endregion

		#region public static List<string> Json2StringList(string json, string[] prop2Ignore = null)
		/// <summary>
		/// 序列化JSON字符串为List&lt;string>类型
		/// </summary>
		/// <param name="json">json字符串, 要求该字符串格式必须是一个字符串数组</param>
		/// <param name="prop2Ignore">序列化时所忽略的字段名字符串数组</param>
		/// <returns>List&lt;string></returns>
		public static List<string> Json2StringList(string json, string[] prop2Ignore = null)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			if (prop2Ignore != null)
			{
				settings.ContractResolver = new PropsContractResolver(prop2Ignore, false);
			}
			// 序列化日期格式
			IsoDateTimeConverter dtConverter = new IsoDateTimeConverter() { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'" };
			settings.Converters.Add(dtConverter);
			// 反序列化结果
			return JsonConvert.DeserializeObject<List<string>>(json, settings);
		}
		#endregion


	}
}
