/*
 * Swings two legs in opposite directions in an endless back-and-forth loop that starts on Start
 * and can be stopped at any time. Each stop or restart first returns the legs to neutral, and
 * StopWalking also returns the body.
 */
using UnityEngine;
using DG.Tweening;

public class EnemyWalkAnimation : MonoBehaviour
{
    [Header("Legs")]
    [SerializeField] private Transform leftLeg;
    [SerializeField] private Transform rightLeg;
    [SerializeField] private float legSwingAngle = 10f;
    [SerializeField] private float legSwingDuration = 0.3f;
    
    [Header("Body")]
    [SerializeField] private Transform body;
    [SerializeField] private float bodyBounceHeight = 0.05f;
    [SerializeField] private float bodyBounceDuration = 0.5f;
    
    private Sequence walkSequence;
    
    private void Start()
    {
        StartWalking();
    }
    
    public void StartWalking()
    {
        // Останавливаем предыдущие анимации если есть
        walkSequence?.Kill();
        // The rotations are relative, so the legs are zeroed first. Otherwise a restart would add
        // the swing on top of whatever angle the killed sequence left behind.
        leftLeg.localRotation = Quaternion.identity;
        rightLeg.localRotation = Quaternion.identity;

        // Создаём sequence для ходьбы (pingpong)
        walkSequence = DOTween.Sequence();

        walkSequence.Append(leftLeg.DOBlendableLocalRotateBy(new Vector3(0, 0, legSwingAngle), legSwingDuration).SetEase(Ease.InOutSine));
        walkSequence.Join(rightLeg.DOBlendableLocalRotateBy(new Vector3(0, 0, -legSwingAngle), legSwingDuration).SetEase(Ease.InOutSine));
        
        // This second step undoes the first and brings both legs back to neutral. Yoyo looping
        // then plays the pair forward and backward forever.
        walkSequence.Append(leftLeg.DOBlendableLocalRotateBy(new Vector3(0, 0, -legSwingAngle), legSwingDuration).SetEase(Ease.InOutSine));
        walkSequence.Join(rightLeg.DOBlendableLocalRotateBy(new Vector3(0, 0, legSwingAngle), legSwingDuration).SetEase(Ease.InOutSine));

        walkSequence.SetLoops(-1, LoopType.Yoyo);
    }
    
    public void StopWalking()
    {
        // Останавливаем анимации
        walkSequence?.Kill();
        body.DOKill();
        
        // Возвращаем в нейтральное положение
        leftLeg.localRotation = Quaternion.identity;
        rightLeg.localRotation = Quaternion.identity;
        body.localPosition = Vector3.zero;
    }
    
    private void OnDestroy()
    {
        // Killing the sequence here stops it from driving the leg transforms after this object is
        // gone.
        walkSequence?.Kill();
    }
}
