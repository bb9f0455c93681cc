/*
 * Tracks keyboard state for one shared instance: AdvanceFrame polls GInput for every KeyCode,
 * merges presses queued by PostKeyPress and gathers typed characters. Presses land in a buffer.
 * Each AdvanceFrame shifts current into previous and the buffer into current, so the query methods
 * read a stable snapshot between calls. AdvanceFrame must run once per frame for KeyPressed edge
 * detection to work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class KeyboardReader
{
    private readonly bool[] keyTableBuffer;
    private readonly bool[] keyTableCurrent;
    private readonly bool[] keyTablePrevious;
    private readonly bool[] keyReleasedBuffer;
    /// <summary>
    /// All defined KeyCode values; the constructor sizes the tables from these and AdvanceFrame
    /// polls each one.
    /// </summary>
    private KeyCode[] KeyValues = (KeyCode[]) Enum.GetValues( typeof( KeyCode ) );
    /// <summary>
    /// Typed characters accumulated across frames until GetLastKeys drains them.
    /// </summary>
    private readonly IList<char> lastKeys = new List<char>(10);
    private bool wasKeyPressed;

    protected internal IList<KeyCode> postedKeyPresses = new List<KeyCode>();

    private KeyboardReader()
    {
        // Sizes the tables to the largest KeyCode value plus one, so every enum value, gaps
        // included, can be used directly as an index.
        var size = 0;
        foreach( var key in KeyValues )
        {
            if( (int) key >= size )
                size = (int) key + 1;
        }

        keyTableBuffer = new bool[ size ];
        keyTableCurrent = new bool[ size ];
        keyTablePrevious = new bool[ size ];
        keyReleasedBuffer = new bool[ size ];
    }

    private static KeyboardReader instance = new KeyboardReader();

    public static KeyboardReader Instance
    {
        get { return instance; }
    }

    public virtual IList<char> GetLastKeys()
    {
        // Returns a copy and clears the queue, so each typed character is handed out only once.
        var result = new List<char>(lastKeys);
        lastKeys.Clear();
        return result;
    }

    public virtual bool IsKeyDown( KeyCode key )
    {
        return keyTableCurrent[ (int) key ];
    }

    public virtual bool WasKeyDown( KeyCode key )
    {
        return keyTablePrevious[ (int) key ];
    }

    public virtual bool KeyPressed( KeyCode key )
    {
        return IsKeyDown( key ) && !WasKeyDown( key );
    }

    public virtual void AdvanceFrame()
    {
        foreach( var key in KeyValues )
        {
            if( GInput.GetKeyDown( key ) )
                KeyPressedInternal( key );
            if( GInput.GetKeyUp( key ) )
                KeyReleasedInternal( key );
        }
        // A posted key is pressed and released at once: after the copy below it reads as down for
        // exactly one frame, then the release clears it from the buffer.
        foreach( var key in postedKeyPresses )
        {
            KeyPressedInternal( key );
            KeyReleasedInternal( key );
        }
        postedKeyPresses.Clear();

        foreach (var c in GInput.inputString.ToCharArray())
        {
            lastKeys.Add( c );
        }

        // Order matters: previous must take current before current takes the buffer, otherwise
        // both would hold the same values and KeyPressed could never be true.
        Array.Copy( keyTableCurrent, 0, keyTablePrevious, 0, keyTableCurrent.Length );
        Array.Copy( keyTableBuffer, 0, keyTableCurrent, 0, keyTableCurrent.Length );
        // Releases clear the buffer only after the copy, so a key pressed and released within one
        // frame is still seen as down in current.
        for( var i = 0; i < keyReleasedBuffer.Length; i++ )
            if( keyReleasedBuffer[ i ] )
            {
                keyReleasedBuffer[ i ] = false;
                keyTableBuffer[ i ] = false;
            }
    }

    public virtual void KeyPressedInternal( KeyCode code )
    {
        var keyCode = (int) code;
        // Set even for out-of-range codes and stays set until ResetWasKeyPressed; index 0 and
        // out-of-range codes are not stored.
        wasKeyPressed = true;
        if( keyCode > 0 && keyCode < keyTableCurrent.Length )
        {
            keyTableBuffer[ keyCode ] = true;
            // Current is cleared so the key reads as not down until the next AdvanceFrame copies
            // the buffer into it.
            keyTableCurrent[ keyCode ] = false;
        }
    }

    public virtual void KeyReleasedInternal( KeyCode code )
    {
        var key = (int) code;
        if( key > 0 && key < keyTableCurrent.Length )
            keyReleasedBuffer[ key ] = true;
    }

    public virtual void Flush()
    {
        for( var i = 0; i < keyTableBuffer.Length; i++ )
            keyTableBuffer[ i ] = false;
        for( var i = 0; i < keyTableCurrent.Length; i++ )
            keyTableCurrent[ i ] = false;
        for( var i = 0; i < keyTablePrevious.Length; i++ )
            keyTablePrevious[ i ] = false;
        for( var i = 0; i < keyReleasedBuffer.Length; i++ )
            keyReleasedBuffer[ i ] = false;
    }

    public virtual void FlushKey( KeyCode key )
    {
        var k = (int) key;
        keyTableBuffer[ k ] = false;
        keyTableCurrent[ k ] = false;
        keyTablePrevious[ k ] = false;
        keyReleasedBuffer[ k ] = false;
    }

    /// <summary>
    /// Accepts both the keypad and top-row digit keys; numbers outside 0 to 9 give false.
    /// </summary>
    public virtual bool IsNumberKeyPressed( int number )
    {
        switch( number )
        {
            case 0:
                return KeyPressed( KeyCode.Keypad0 ) || KeyPressed( KeyCode.Alpha0 );
            case 1:
                return KeyPressed( KeyCode.Keypad1 ) || KeyPressed( KeyCode.Alpha1 );
            case 2:
                return KeyPressed( KeyCode.Keypad2 ) || KeyPressed( KeyCode.Alpha2 );
            case 3:
                return KeyPressed( KeyCode.Keypad3 ) || KeyPressed( KeyCode.Alpha3 );
            case 4:
                return KeyPressed( KeyCode.Keypad4 ) || KeyPressed( KeyCode.Alpha4 );
            case 5:
                return KeyPressed( KeyCode.Keypad5 ) || KeyPressed( KeyCode.Alpha5 );
            case 6:
                return KeyPressed( KeyCode.Keypad6 ) || KeyPressed( KeyCode.Alpha6 );
            case 7:
                return KeyPressed( KeyCode.Keypad7 ) || KeyPressed( KeyCode.Alpha7 );
            case 8:
                return KeyPressed( KeyCode.Keypad8 ) || KeyPressed( KeyCode.Alpha8 );
            case 9:
                return KeyPressed( KeyCode.Keypad9 ) || KeyPressed( KeyCode.Alpha9 );
            default:
                return false;
        }
    }

    public virtual bool WasKeyPressed()
    {
        return wasKeyPressed;
    }

    public virtual void ResetWasKeyPressed()
    {
        wasKeyPressed = false;
    }

    public virtual void PostKeyPress( KeyCode key )
    {
        postedKeyPresses.Add( key );
    }
}
