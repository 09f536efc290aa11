/*
 * Serializable holder that pairs an AI difficulty with car-control settings.
 */
using UnityEngine;

[System.Serializable]
public class AIbehaviorSettings {

	public TypeDifficulty TypeDifficultyAI;
	public CarControlSettings carControlSettings;
}
