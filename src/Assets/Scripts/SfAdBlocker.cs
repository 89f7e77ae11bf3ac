/*
 * Keeps a block window measured in real time. Block only sets a flag, and Update then moves from
 * IDLE to BLOCKING and sets the release time. Another Block while blocking pushes the release time
 * out again. IsBlocked is true from the Block call itself, before Update runs.
 */
using UnityEngine;
using System;

public class SfAdBlocker : MonoBehaviour
{
    /// <summary>
    /// Seconds added to Time.realtimeSinceStartup, so Time.timeScale does not shorten the window.
    /// </summary>
    private float _releaseTime = 50.0f;
    
    private enum enSTATE
    {
        IDLE,
        BLOCKING
    }
   
    void Start () 
    {
        
    }
    
    private enSTATE _state = enSTATE.IDLE;
    
    private float _timeToRelease;
    private Boolean _block;
    
    private void Update () 
    {
        switch(this._state)
        {
        case enSTATE.IDLE:
            if(this._block)
            {
                this._block = false;
                this.ResetTimer();
                this._state = enSTATE.BLOCKING;
            }
            break;
        case enSTATE.BLOCKING:
            if(Time.realtimeSinceStartup >= this._timeToRelease)
            {
                this._state = enSTATE.IDLE;
            }
            else if(this._block)
            {
                this._block = false;
                this.ResetTimer();
            }
            break;
        }
    }
    
    private void ResetTimer()
    {
        this._timeToRelease = Time.realtimeSinceStartup + this._releaseTime;
    }
    
    public void Block()
    {
        this._block = true;
    }
    
    public Boolean IsBlocked()
    {
        return this._block || this._state == enSTATE.BLOCKING;
    }
}
