/*
 * A version view: Init sets it up, and OnChanged and OnEdited notify listeners separately.
 */
using System;

public interface IVersionView
{
    event Action OnChanged;
    event Action OnEdited;
    void Init();
}
