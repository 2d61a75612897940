/*
 * Holds three clip lists, for pick-up, hit and destroy sounds; the empty constructor leaves all of
 * them null, which PlaySound's list overload reports as a warning.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundsGroup
{
    public List<AudioClip> pickUp;
    public List<AudioClip> hit;
    public List<AudioClip> destroy;
    public SoundsGroup(){}
    public SoundsGroup(List<AudioClip> pickUp, List<AudioClip> hit, List<AudioClip> destroy)
    {
        this.pickUp = pickUp;
        this.hit = hit;
        this.destroy = destroy;
    }
}
