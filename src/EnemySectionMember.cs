/*
 * An enemy-specific kind of SectionMember that adds no members of its own.
 */
using UnityEngine;

namespace Oblerio
{
    public class EnemySectionMember : SectionMember
    {
        
    }
}
