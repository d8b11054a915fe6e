/*
 * Holds the serializable per-pixel samples that analysis exports as JSON. Each sample stores its
 * block colour as a byte, its CCT, and three parallel channel arrays. The collection turns the
 * list into an array so JsonUtility can write it out.
 */
using System;
using DiscoCapture;
using System.Collections.Generic;
using UnityEngine;

namespace DiscoData
{
    [Serializable]
    public class FinalPixelDataCollection
    {
        public FinalPixelData[] data;
        public FinalPixelDataCollection(List<FinalPixelData> data)
        {
            this.data = data.ToArray();
        }
    }

    [Serializable]
    public class FinalPixelData
    {
        public byte blockColor;
        public double cct;
        public byte[] channel1;
        public byte[] channel2;
        public byte[] channel3;
        public FinalPixelData(double cct, BlockColor blockColor, byte[] ch1, byte[] ch2, byte[] ch3)
        {
            this.blockColor = (byte)blockColor;
            this.cct = cct;
            channel1 = ch1;
            channel2 = ch2;
            channel3 = ch3;
        }
    }
}
