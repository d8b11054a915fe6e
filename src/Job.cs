/*
 * Runs a long loop on a worker thread through ThreadedJob, adding each inData element's neighbour
 * into it and wrapping at the array end.
 */
using Disco;
using UnityEngine;

public class Job : ThreadedJob
{
    public Vector3[] inData;
    public Vector3[] outData;

    protected override void ThreadFunction()
    {
        const int count = 100000000;
        for (int i = 0; i < count; i++)
        {
            inData[i % inData.Length] += inData[(i + 1) % inData.Length];
        }
    }

    protected override void OnFinished()
    {
        for (int i = 0; i < inData.Length; i++)
        {
        }
    }
}
