/*
 * Abstract factory for AI car behaviours per difficulty. EasyFactory stores the AIbehaviorSettings
 * and builds a BehaviorEasyCarControl from its carControlSettings, whose constructor calls Init.
 */
using UnityEngine;

public abstract class DifficultyLevelsFactory
{
    
    protected AIbehaviorSettings behaviorSettings;

    public abstract BehaviorCarControl CreateBehaviorCarControl(Transform transformCarAI);

}

public class EasyFactory : DifficultyLevelsFactory
{
    public EasyFactory(AIbehaviorSettings settings)
    {
       behaviorSettings=settings;
    }

    public override BehaviorCarControl  CreateBehaviorCarControl(Transform transformCarAI)
    {
       
        return new BehaviorEasyCarControl(transformCarAI, behaviorSettings.carControlSettings);
    }
}
