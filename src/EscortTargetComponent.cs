/*
 * Declares an escort target unit component that adds nothing to its AbstractUnitComponent base.
 */
using UnityEngine;

public class EscortTargetComponent : AbstractUnitComponent
{

}
