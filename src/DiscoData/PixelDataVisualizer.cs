/*
 * Draws scatter plots of per-pixel samples on three 4096×256 textures, one per channel. The x axis
 * is CCT scaled across the width and the y axis is the channel value. Every pixel starts in its
 * channel's tint with zero alpha, and plotting a sample makes its pixel opaque. The channel
 * buttons bring one display to the front.
 */
using DiscoCapture;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DiscoData
{
    public class PixelDataVisualizer : MonoBehaviour
    {
        public static readonly int ChannelCount = 3;
        public RawImage[] channelDisplays = new RawImage[ChannelCount];
        private Texture2D[] channelTextures = new Texture2D[ChannelCount];
        public static readonly int TextureWidth = 4096;
        public static readonly int TextureHeight = 256;

        public Button[] channelButtons = new Button[ChannelCount];

        void Start()
        {
            InitializeTextures();
            RegisterButtonListeners();
        }

        private void InitializeTextures()
        {
            var pixels = new Color32[TextureWidth * TextureHeight];
            // Zero alpha makes untouched pixels see-through, while keeping each texture's tint so
            // that plotted points show up in their channel's colour.
            var zeroColors = new[] { new Color32(255, 0, 0, 0), new Color32(0, 255, 0, 0), new Color32(0, 0, 255, 0) };
            for (int t = 0; t < ChannelCount; ++t)
            {
                var zeroData = zeroColors[t];
                for (int i = 0; i < pixels.Length; ++i)
                {
                    pixels[i] = zeroData;
                }
                // One pixel array is refilled and reused for all three textures, which works
                // because SetPixels32 copies the data into each texture.
                InitTexture(t, pixels);
            }
        }

        private void InitTexture(int channelIndex, Color32[] colors)
        {
            var texture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels32(colors);
            texture.Apply();
            channelDisplays[channelIndex].texture = texture;
            channelTextures[channelIndex] = texture;           
        }

        private void RegisterButtonListeners()
        {
            for (int i = 0; i < channelButtons.Length; i++)
            {
                // Copying the index into a local gives each listener its own value. Capturing i
                // would leave every button toggling the index the loop ended on.
                var channelIndex = i;
                channelButtons[i].onClick.AddListener(()=> ToggleChannel(channelIndex));
            }
        }

        public void ToggleChannel(int channelIndex)
        {

            // Moving the display to last sibling makes it draw over the other channel displays.
            channelDisplays[channelIndex].rectTransform.SetAsLastSibling();

        }

        public void PlotData(List<FinalPixelData> dataList, BlockColor blockColor, double minColorTemp, double colorTempSpan)
        {
            // If colorTempSpan is 2000, each kelvin is 2.048 pixels wide, so a sample 1000 K above
            // the minimum lands at x = 2048. Hue uses OpenCV's 8-bit range of 0 to 179, so hue 90
            // maps to y = 128. Intensity and saturation map one to one.
            double scaleFactor_CCT = PixelDataVisualizer.TextureWidth / colorTempSpan;
            double scaleFactor_Hue = PixelDataVisualizer.TextureHeight / 180d;
            double scaleFactor_Intensity = PixelDataVisualizer.TextureHeight / 256d;
            double scaleFactor_Sat = PixelDataVisualizer.TextureHeight / 256d;

            for (int i = 0; i < dataList.Count; i++)
            {
                var data = dataList[i];

                if (data.blockColor != (byte)blockColor) continue;

                int cctVal = (int)((data.cct - minColorTemp) * scaleFactor_CCT);

                for (int j = 0; j < data.channel1.Length; j++)
                {
                    int hueVal = (int)(data.channel1[j] * scaleFactor_Hue);
                    int intensityVal = (int)(data.channel2[j] * scaleFactor_Intensity);
                    int satVal = (int)(data.channel3[j] * scaleFactor_Sat);

                    UpdatePixel(cctVal, hueVal, 0);
                    UpdatePixel(cctVal, intensityVal, 1);
                    UpdatePixel(cctVal, satVal, 2);
                }
            }

            // SetPixel changes reach the GPU only on Apply, so all three textures are uploaded
            // once after every point is set.
            ApplyAllTextureChanges();
        }

        private void ApplyAllTextureChanges()
        {
            for (int i = 0; i < channelTextures.Length; ++i)
            {
                channelTextures[i].Apply();
            }
        }

        void UpdatePixel(int x, int y, int channelIndex)
        {

            var channelTexture = channelTextures[channelIndex];
            // Plotting only sets alpha to 1, so many samples on the same pixel look the same as
            // one sample.
            var pixel = channelTexture.GetPixel(x, y);
            pixel = new Color(pixel.r, pixel.g, pixel.b, 1);
            channelTexture.SetPixel(x, y, pixel);
        }

    }
}
