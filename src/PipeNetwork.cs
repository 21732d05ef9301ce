/*
 * An ordered chain of pipes. It gives the exit direction at either end from the vector between the
 * end pipe and its neighbour in pipes. With one pipe or none, the caller's ingoing direction is
 * passed through instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class PipeNetwork
{
    public PipeScript startPipe;
    public PipeScript endPipe;

    public Vector2 GetStartPipeExitDir(Vector2 ingoingDir)
    {
        if (pipes.Count > 1)
        {
            // Vector from the second pipe to the start pipe.
            Vector2 dirFromPipe = startPipe.transform.position - pipes[1].transform.position;
            return startPipe.GetOutgoingDir(dirFromPipe);
        }
        else
        {
            return startPipe.GetOutgoingDir(ingoingDir);
        }
    }

    public Vector2 GetEndPipeExitDir(Vector2 ingoingDir)
    {
        if (pipes.Count > 1)
        {
            // Vector from the second-to-last pipe to the end pipe.
            Vector2 dirFromPipe = endPipe.transform.position - pipes[pipes.Count - 2].transform.position;
            return endPipe.GetOutgoingDir(dirFromPipe);
        }
        else
        {
            return endPipe.GetOutgoingDir(ingoingDir);
        }
    }

    public List<PipeScript> pipes = new List<PipeScript>();
}
