/*
 * Lists paint and erase stages; each Item stage is 65536 plus its plain stage, e.g. ItemPrePaint =
 * 65536 + PrePaint.
 */
namespace RenneBex
{
    public enum CustomDrawStage
    {
        PrePaint = 1,
        PostPaint = 2,
        PreErase = 3,
        PostErase = 4,
        ItemPrePaint = 65537,
        ItemPostPaint = 65538,
        ItemPreErase = 65539,
        ItemPostErase = 65540
    }
}
