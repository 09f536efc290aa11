/*
 * Builds one rich-text report of device and graphics capabilities from Unity's SystemInfo at Start
 * and lets a key show or hide the window that holds it. GetHWInfo checks each inspector flag in a
 * fixed order and calls a matching writer. Each writer appends a bold light-blue title, an italic
 * value and a newline to the shared StringBuilder through the paired Begin/End format helpers. The
 * two texture-format sections instead add one indented, brown-labelled line per format. The
 * finished string is assigned to hwinfo_text once, so values and flags are read only at startup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class HWInfo : MonoBehaviour 
{
	/// <summary>
	/// Polled in Update; each press flips the window between shown and hidden.
	/// </summary>
	public KeyCode show_info_key = KeyCode.F1;
	
	[Header("Info Configuration")]
	[Space(5f)]
	public bool batery_level_info = true;
	public bool device_model_info = true;
	public bool device_name_info = true;
	public bool device_type_info = true;
	public bool graphics_device_name_info = true;
	public bool graphics_device_type_info = true;
	public bool graphics_device_vendor_info = true;
	public bool graphics_device_version_info = true;
	public bool graphics_memory_size_info = true;
	public bool graphics_multithreaded_info = true;
	public bool graphics_shader_level_info = true;
	public bool max_texture_size_info = true;
	public bool npot_support_info = true;
	public bool operating_system_info = true;
	public bool operating_system_family_info = true;
	public bool processor_count_info = true;
	public bool processor_frecuency_info = true;
	public bool processor_type_info = true;
	public bool support_audio_info = true;
	public bool support_compute_shaders_info = true;
	public bool support_image_effects_info = true;
	public bool support_instancing_info = true;
	public bool support_motion_vectors_info = true;
	public bool support_raw_shadows_depth_sampling_info = true;
	public bool support_shadows_info = true;
	public bool system_memory_size_info = true;
	public bool support_texture_format_info = true;
	public bool support_render_texture_format_info = true;
	
	/// <summary>
	/// Shared output buffer that every writer and format helper appends to; nothing else clears it.
	/// </summary>
	StringBuilder _strb_hwinfo = new StringBuilder();
	
	/// <summary>
	/// Dereferenced without a null check in ShowInfoDialog, so it must be assigned before the key
	/// is pressed.
	/// </summary>
	public GameObject hwinfo_window;
	/// <summary>
	/// Receives the whole report in one assignment at the end of GetHWInfo, so it must be assigned
	/// before Start runs.
	/// </summary>
	public Text hwinfo_text;

	
	void Start ()
	{
		// The report is built only here, so every value in it, including battery level, is a
		// snapshot from startup.
		GetHWInfo();
	}
	

	void Update ()
	{
		// GetKeyDown is true only on the frame the key goes down, so holding the key does not make
		// the window flicker.
		if(Input.GetKeyDown(show_info_key))
		{
			ShowInfoDialog();
		}
	}
	
	/// <summary>
	/// Public, so other code can toggle the same window as the key.
	/// </summary>
	public void ShowInfoDialog()
	{
		// Uses the window's own active flag; if a parent is inactive, the flag still flips but
		// nothing appears.
		hwinfo_window.SetActive(!hwinfo_window.activeSelf);
	}
	
	void GetHWInfo()
	{
		// Setting Capacity below the builder's current Length throws, so this line requires an
		// empty builder, which holds on the single call from Start.
		_strb_hwinfo.Capacity = 0;
	
		// Batery Level
		if(batery_level_info)
		{
			GetBateryLevelInfo();
		}
		// Device Model
		if(device_model_info)
		{
			GetDeviceModelInfo();
		}
		// Device Name
		if(device_name_info)
		{
			GetDeviceNameInfo();
		}
		// Device Type
		if(device_type_info)
		{
			GetDeviceTypeInfo();
		}
		// Graphics Device Name
		if(graphics_device_name_info)
		{
			GetGraphicsDeviceNameInfo();
		}
		// Graphics Device Type
		if(graphics_device_type_info)
		{
			GetGraphicsDeviceTypeInfo();
		}
		// Graphics Device Vendor
		if(graphics_device_vendor_info)
		{
			GetGraphicsDeviceVendorInfo();
		}
		// Graphics Device Version
		if(graphics_device_version_info)
		{
			GetGraphicsDeviceVersionInfo();
		}
		// Graphics Memory Size
		if(graphics_memory_size_info)
		{
			GetGraphicsMemorySizeInfo();
		}
		// Graphics Multithreaded
		if(graphics_multithreaded_info)
		{
			GetGraphicsMultithreadedInfo();
		}
		// Graphics Shader Level
		if(graphics_shader_level_info)
		{
			GetGraphicsShaderLevelInfo();
		}
		// Max Texture Size
		if(max_texture_size_info)
		{
			GetMaxTextureSizeInfo();
		}
		// NPOT Suport
		if(npot_support_info)
		{
			GetNPOTSupportInfo();
		}
		// Operating System
		if(operating_system_info)
		{
			GetOperatingSystemInfo();
		}
		// Operating System Family
		if(operating_system_family_info)
		{
			GetOperatingSystemFamilyInfo();
		}
		// Processor Count
		if(processor_count_info)
		{
			GetProcessorCountInfo();
		}
		// Processor Frecuency
		if(processor_frecuency_info)
		{
			GetProcessorFrecuencyInfo();
		}
		// Processor Type
		if(processor_type_info)
		{
			GetProcessorTypeInfo();
		}
		// Support Audio
		if(support_audio_info)
		{
			GetSupportAudioInfo();
		}
		// Support Compute Shaders
		if(support_compute_shaders_info)
		{
			GetSupportComputeShadersInfo();
		}
		// Support Image Effect
		if(support_image_effects_info)
		{
			GetSupportImageEffectsInfo();
		}
		// Support Instancing
		if(support_instancing_info)
		{
			GetSupportInstancingInfo();
		}
		// Support Motion Vectors
		if(support_motion_vectors_info)
		{
			GetSupportMotionVectorsInfo();
		}
		// Support Raw Shadow Depth Sampling
		if(support_raw_shadows_depth_sampling_info)
		{
			GetSupportRawShadowsDepthSamplingInfo();
		}
		// Support Shadows
		if(support_shadows_info)
		{
			GetSupportShadowsInfo();
		}
		// System Memory Size
		if(system_memory_size_info)
		{
			GetSystemMemorySizeInfo();
		}
		// Support Texture Format
		if(support_texture_format_info)
		{
			GetSupportTextureFormatInfo();
		}
		// Support Render Texture Format
		if(support_render_texture_format_info)
		{
			GetSupportRenderTextureFormatInfo();
		}
		
		// The tags appended by the format helpers show as styling only when the Text has rich text
		// enabled; otherwise they appear literally.
		hwinfo_text.text = _strb_hwinfo.ToString();
	}
	
	// -------------------------------------------------------
	
	void GetBateryLevelInfo()
	{
		// Every single-value writer follows the same order: title, italic value, then a newline,
		// so each item sits on its own line.
		BeginTitleFormat();
		_strb_hwinfo.Append("Batery Level: ");
		EndTitleFormat();
		BeginDataFormat();
		// Unity reports battery level as a fraction from 0 to 1, or -1 where it is not available.
		_strb_hwinfo.Append(SystemInfo.batteryLevel);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetDeviceModelInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Device Model: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.deviceModel);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetDeviceNameInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Device Name: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.deviceName);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetDeviceTypeInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Device Type: ");
		EndTitleFormat();
		BeginDataFormat();
		// Enum values such as the device type are appended as the name of their enum member.
		_strb_hwinfo.Append(SystemInfo.deviceType);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetGraphicsDeviceNameInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Graphics Device Name: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.graphicsDeviceName);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetGraphicsDeviceTypeInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Graphics Device Type: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.graphicsDeviceType);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetGraphicsDeviceVendorInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Graphics Device Vendor: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.graphicsDeviceVendor);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetGraphicsDeviceVersionInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Graphics Device Version: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.graphicsDeviceVersion);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetGraphicsMemorySizeInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Graphics Memory Size: ");
		EndTitleFormat();
		BeginDataFormat();
		// Unity reports this size in megabytes.
		_strb_hwinfo.Append(SystemInfo.graphicsMemorySize);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetGraphicsMultithreadedInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Graphics Multithreaded: ");
		EndTitleFormat();
		BeginDataFormat();
		// Booleans are appended as "True" or "False".
		_strb_hwinfo.Append(SystemInfo.graphicsMultiThreaded);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetGraphicsShaderLevelInfo()
	{
		// The raw shader level is read once and mapped to a description instead of being printed
		// as a number.
		int shader_lvl = SystemInfo.graphicsShaderLevel;
		BeginTitleFormat();
		_strb_hwinfo.Append("Graphics Shader Level: ");
		EndTitleFormat();
		BeginDataFormat();
		// Thresholds are tested in ascending order, so the first bound the level does not exceed
		// picks the text. For example, 21 to 25 gives Shader Model 2.5, 45 gives the Metal /
		// OpenGL ES 3.1 line, and 46 gives OpenGL 4.1.
		if(shader_lvl <= 20)
		{
			_strb_hwinfo.Append("Shader Model 2.0");
		}
		else if(shader_lvl <= 25)
		{
			_strb_hwinfo.Append("Shader Model 2.5 (DX11 feature level 9.3 feature set)");
		}
		else if(shader_lvl <= 30)
		{
			_strb_hwinfo.Append("Shader Model 3.0");
		}
		else if(shader_lvl <= 35)
		{
			_strb_hwinfo.Append("OpenGL ES 3.0 capabilities (Shader Model 3.0 + integers, texture arrays, instancing)");
		}
		else if(shader_lvl <= 40)
		{
			_strb_hwinfo.Append("Shader Model 4.0 (DX10.0)");
		}
		else if(shader_lvl <= 45)
		{
			_strb_hwinfo.Append("Metal / OpenGL ES 3.1 capabilities (Shader Model 3.5 + compute shaders)");
		}
		else if(shader_lvl <= 46)
		{
			_strb_hwinfo.Append("OpenGL 4.1 capabilities (Shader Model 4.0 + tessellation)");
		}
		else if(shader_lvl <= 50)
		{
			_strb_hwinfo.Append("Shader Model 5.0 (DX11.0)");
		}
		// A level above 50 matches no branch and leaves an empty italic pair after the title.
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetMaxTextureSizeInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Max Texture Size: ");
		EndTitleFormat();
		BeginDataFormat();
		// Largest texture dimension, in pixels, that the GPU accepts.
		_strb_hwinfo.Append(SystemInfo.maxTextureSize);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetNPOTSupportInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("NPOT Support: ");
		EndTitleFormat();
		BeginDataFormat();
		// Appended as the name of the NPOTSupport enum value.
		_strb_hwinfo.Append(SystemInfo.npotSupport);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetOperatingSystemInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Operating System: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.operatingSystem);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetOperatingSystemFamilyInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Operating System Family: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.operatingSystemFamily);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetProcessorCountInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Processor Count: ");
		EndTitleFormat();
		BeginDataFormat();
		// Number of logical processors that Unity reports.
		_strb_hwinfo.Append(SystemInfo.processorCount);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetProcessorFrecuencyInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Processor Frecuency: ");
		EndTitleFormat();
		BeginDataFormat();
		// Unity reports this frequency in MHz.
		_strb_hwinfo.Append(SystemInfo.processorFrequency);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetProcessorTypeInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Processor Type: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.processorType);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportAudioInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Audio: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.supportsAudio);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportComputeShadersInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Compute Shaders: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.supportsComputeShaders);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportImageEffectsInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Image Effects: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.supportsImageEffects);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportInstancingInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Instancing: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.supportsInstancing);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportMotionVectorsInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Motion Vectors: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.supportsMotionVectors);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportRawShadowsDepthSamplingInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Raw Shadows Depth Sampling: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.supportsRawShadowDepthSampling);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportShadowsInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Shadows: ");
		EndTitleFormat();
		BeginDataFormat();
		_strb_hwinfo.Append(SystemInfo.supportsShadows);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSystemMemorySizeInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("System Memory Size: ");
		EndTitleFormat();
		BeginDataFormat();
		// Unity reports system memory in megabytes.
		_strb_hwinfo.Append(SystemInfo.systemMemorySize);
		EndDataFormat();
		AddLineSpace();
	}
	
	void GetSupportTextureFormatInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Texture Format: ");
		EndTitleFormat();
		// The title line carries no value of its own; each format call starts a new indented line
		// beneath it.
		CheckTextureFormatSupport(TextureFormat.Alpha8);
		CheckTextureFormatSupport(TextureFormat.ARGB32);
		CheckTextureFormatSupport(TextureFormat.ARGB4444);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGBA_4x4);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGBA_5x5);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGBA_6x6);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGBA_8x8);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGBA_10x10);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGBA_12x12);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGB_4x4);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGB_5x5);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGB_6x6);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGB_8x8);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGB_10x10);
		CheckTextureFormatSupport(TextureFormat.ASTC_RGB_12x12);
		CheckTextureFormatSupport(TextureFormat.ETC_RGB4);
		CheckTextureFormatSupport(TextureFormat.ETC2_RGBA8);
		CheckTextureFormatSupport(TextureFormat.BC4);
		CheckTextureFormatSupport(TextureFormat.BC5);
		CheckTextureFormatSupport(TextureFormat.BC6H);
		CheckTextureFormatSupport(TextureFormat.BC7);
		CheckTextureFormatSupport(TextureFormat.BGRA32);
		CheckTextureFormatSupport(TextureFormat.DXT1);
		CheckTextureFormatSupport(TextureFormat.DXT1Crunched);
		CheckTextureFormatSupport(TextureFormat.DXT5);
		CheckTextureFormatSupport(TextureFormat.DXT5Crunched);
		CheckTextureFormatSupport(TextureFormat.EAC_R);
		CheckTextureFormatSupport(TextureFormat.EAC_RG);
		CheckTextureFormatSupport(TextureFormat.EAC_RG_SIGNED);
		CheckTextureFormatSupport(TextureFormat.EAC_R_SIGNED);
		CheckTextureFormatSupport(TextureFormat.ETC2_RGB);
		CheckTextureFormatSupport(TextureFormat.ETC2_RGBA1);
		CheckTextureFormatSupport(TextureFormat.ETC2_RGBA8);
		CheckTextureFormatSupport(TextureFormat.ETC_RGB4);
		CheckTextureFormatSupport(TextureFormat.PVRTC_RGB2);
		CheckTextureFormatSupport(TextureFormat.PVRTC_RGB4);
		CheckTextureFormatSupport(TextureFormat.PVRTC_RGBA2);
		CheckTextureFormatSupport(TextureFormat.PVRTC_RGBA4);
		CheckTextureFormatSupport(TextureFormat.R16);
		CheckTextureFormatSupport(TextureFormat.R8);
		CheckTextureFormatSupport(TextureFormat.RFloat);
		CheckTextureFormatSupport(TextureFormat.RFloat);
		CheckTextureFormatSupport(TextureFormat.RG16);
		CheckTextureFormatSupport(TextureFormat.RGB24);
		CheckTextureFormatSupport(TextureFormat.RGB565);
		CheckTextureFormatSupport(TextureFormat.RGB9e5Float);
		CheckTextureFormatSupport(TextureFormat.RGBA32);
		CheckTextureFormatSupport(TextureFormat.RGBA4444);
		CheckTextureFormatSupport(TextureFormat.RGBAFloat);
		CheckTextureFormatSupport(TextureFormat.RGBAHalf);
		CheckTextureFormatSupport(TextureFormat.RGFloat);
		CheckTextureFormatSupport(TextureFormat.RGHalf);
		CheckTextureFormatSupport(TextureFormat.RHalf);
		CheckTextureFormatSupport(TextureFormat.YUY2);
		// Ends the last format line so that the next section starts on a fresh line.
		AddLineSpace();
	}
	
	void GetSupportRenderTextureFormatInfo()
	{
		BeginTitleFormat();
		_strb_hwinfo.Append("Support Render Texture Format: ");
		EndTitleFormat();
		// Same layout as the texture section, but each line shows whether the format can be used
		// as a render target.
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGB1555);
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGB2101010);
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGB32);
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGB4444);
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGB64);
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGBFloat);
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGBHalf);
		CheckRenderTextureFormatSupport(RenderTextureFormat.ARGBInt);
		CheckRenderTextureFormatSupport(RenderTextureFormat.BGR101010_XR);
		CheckRenderTextureFormatSupport(RenderTextureFormat.BGRA10101010_XR);
		CheckRenderTextureFormatSupport(RenderTextureFormat.BGRA32);
		CheckRenderTextureFormatSupport(RenderTextureFormat.Default);
		CheckRenderTextureFormatSupport(RenderTextureFormat.DefaultHDR);
		CheckRenderTextureFormatSupport(RenderTextureFormat.Depth);
		CheckRenderTextureFormatSupport(RenderTextureFormat.R8);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RFloat);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RG16);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RG32);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RGB111110Float);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RGB565);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RGBAUShort);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RGFloat);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RGHalf);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RGInt);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RHalf);
		CheckRenderTextureFormatSupport(RenderTextureFormat.RInt);
		CheckRenderTextureFormatSupport(RenderTextureFormat.Shadowmap);
		// Ends the last render-format line; nothing follows this section in the report.
		AddLineSpace();
	}
	
	// -------------------------------------------------------
	
	void CheckTextureFormatSupport(TextureFormat format)
	{
		// The newline comes first, so the first format begins on the line after the title and the
		// last needs the caller's closing newline.
		AddLineSpace();
		AddTabSpace();
		BeginSubTitleFormat();
		// The enum member name labels the line.
		_strb_hwinfo.Append(format.ToString());
		_strb_hwinfo.Append(": ");
		EndSubTitleFormat();
		BeginDataFormat();
		// Appends the True or False result of SystemInfo for this format.
		_strb_hwinfo.Append(SystemInfo.SupportsTextureFormat(format));
		EndDataFormat();
	}
	
	void CheckRenderTextureFormatSupport(RenderTextureFormat format)
	{
		AddLineSpace();
		AddTabSpace();
		BeginSubTitleFormat();
		_strb_hwinfo.Append(format.ToString());
		_strb_hwinfo.Append(": ");
		EndSubTitleFormat();
		BeginDataFormat();
		// Appends the True or False result of SystemInfo for this render texture format.
		_strb_hwinfo.Append(SystemInfo.SupportsRenderTextureFormat(format));
		EndDataFormat();
	}
	
	// -------------------------------------------------------
	
	void BeginTitleFormat()
	{
		// Opens bold and then color; EndTitleFormat closes them in reverse order, which Unity rich
		// text needs for the tags to nest correctly.
		_strb_hwinfo.Append("<b><color=lightblue>");
	}
	
	void EndTitleFormat()
	{
		// Must follow every BeginTitleFormat, or the bold and color spill into the rest of the
		// report.
		_strb_hwinfo.Append("</color></b>");
	}
	
	void BeginSubTitleFormat()
	{
		// Colors only the format name and its colon in the texture-format lines.
		_strb_hwinfo.Append("<color=brown>");
	}
	
	void EndSubTitleFormat()
	{
		// Closes the subtitle color before the italic value opens, so the two tags never overlap.
		_strb_hwinfo.Append("</color>");
	}
	
	void BeginDataFormat()
	{
		// Values are wrapped in italics to set them apart from their titles.
		_strb_hwinfo.Append("<i>");
	}
	
	void EndDataFormat()
	{
		// Paired with BeginDataFormat around every appended value, including the empty value for
		// an unmatched shader level.
		_strb_hwinfo.Append("</i>");
	}
	
	void AddLineSpace()
	{
		// A plain newline character; the Text component breaks lines on it directly.
		_strb_hwinfo.Append("\n");
	}	
	
	void AddTabSpace()
	{
		// Indents each format line under its section title.
		_strb_hwinfo.Append("\t");
	}
}
