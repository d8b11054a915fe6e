/// <summary>
/// Palette colours, named Name_R_G_B. The eight block colours carry the values of
/// ColorVisualizer.blockColorArrayRGB.
/// </summary>
public enum PaletteColor {
	Red_248_79_94,
	Orange_249_137_58,
	Yellow_252_236_39,
	Green_45_208_59,
	Blue_98_177_231,
	Purple_120_88_176,
	Pink_237_57_189,
	White_255_255_255
}
