/*
 * Reduced controller: Awake only registers both instances and initializes Data, and Start, Update
 * and FixedUpdate do nothing.
 */
using UnityEngine;

public class StatsMainTest : StatsMain
{
    protected override void Awake()
    {
        StatsMain.instance = this;
        Stats.instance = this;
        Data.Initialize();
    }

    protected override void Start()
    {

    }

    protected override void Update()
    {
    }

    protected override void FixedUpdate()
    {
    }
}
