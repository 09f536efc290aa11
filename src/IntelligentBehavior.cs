/*
 * Wraps an AI car's control. The constructor picks a difficulty factory from the race manager's
 * settings and builds a BehaviorCarControl for the car's transform, and each MovementBehaviorCar
 * call forwards to that control.
 */
using UnityEngine;

public class IntelligentBehavior {
    private DifficultyLevelsFactory diffLevelFactory;

    private Transform transformCarAI { get; set; }

    public BehaviorCarControl carControl;

    public IntelligentBehavior(Transform transformCarAI) {
        this.transformCarAI = transformCarAI;
        // Every difficulty builds the one behaviour there is, with that difficulty's settings.
        switch (Singleton<RaceManager>.Instance.typeDifficultyGame) {
            case TypeDifficulty.Easy:
            case TypeDifficulty.Normal:
            case TypeDifficulty.Hard:
                diffLevelFactory = new EasyFactory(Singleton<RaceManager>.Instance.SettingsBehaviorAIGame);
                break;

        }
        carControl = diffLevelFactory.CreateBehaviorCarControl(transformCarAI);
    }

    /// <summary>
    /// Each call makes the slowing-down decision first and then applies movement.
    /// </summary>
    public void MovementBehaviorCar() {
        this.carControl.DecideShouldSlowingDown();
        this.carControl.MovementBehaviorCar();
    }
}
