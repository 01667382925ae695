/*
 * Maps surface codes to surface names. FormatValue pairs an id with one key/value option.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace OMInterfaces;

public static class D700Media
{
	/// <summary>
	/// Builds a new dictionary on every call, so a caller can change its copy without affecting
	/// others.
	/// </summary>
	public static Dictionary<string, string> Surfaces()
	{
		return new Dictionary<string, string>
		{
			{ "700", "Glossy" },
			{ "701", "Lustre" },
			{ "702", "Matte" },
			{ "723", "ProSGloss" },
			{ "720", "ProSLuster" },
			{ "722", "ProMatte" }
		};
	}
}

public class FormatValue
{
	public Guid Id;
	public KeyValuePair<string, string> Values;
}
